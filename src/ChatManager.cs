/*
 * Turns Steam lobby events into lines in an on-screen chat log and sends typed text as lobby chat.
 * Handlers are attached in OnEnable and detached in OnDisable. Each handler builds a string and
 * hands it to SendSystemMessage or SendPlayerMessage, which clone the message template under the
 * container in the system or player color. Update watches the Return key: one press opens and
 * focuses the input field, and the next press sends any text to the lobby recorded by
 * OnLobbyEntered and closes the field.
 */
using Steamworks;
using Steamworks.Data;
using TMPro;
using Unity.Netcode;
using Netcode.Transports.Facepunch;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour
{
    [SerializeField] Scrollbar Scrollbar;
    [SerializeField] GameObject _messagesContainer;
    [SerializeField] TMP_InputField _messageInputField;
    [SerializeField] Color32 _systemTextcolor;
    [SerializeField] Color32 _playerTextcolor;
    [SerializeField] GameObject _messagePrefab;

    Lobby currentLobby;

    FacepunchTransport transport;

    private void OnEnable()
    {
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
        SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeave;
        SteamMatchmaking.OnLobbyInvite += OnLobbyInvite;
        SteamMatchmaking.OnChatMessage += OnGameMessageReceived;
        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;
    }

    private void OnDisable()
    {
        SteamMatchmaking.OnLobbyCreated -= OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;
        SteamMatchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoined;
        SteamMatchmaking.OnLobbyMemberLeave -= OnLobbyMemberLeave;
        SteamMatchmaking.OnLobbyInvite -= OnLobbyInvite;
        SteamMatchmaking.OnChatMessage -= OnGameMessageReceived;
        SteamFriends.OnGameLobbyJoinRequested-= OnGameLobbyJoinRequested;
    }

    void Start()
    {
        transport = NetworkManager.Singleton.GetComponent<FacepunchTransport>();
        // Clears the template's text before any clone is made from it.
        _messagePrefab.GetComponent<TextMeshProUGUI>().text = "";
        // The field starts hidden, so the first Return press opens it rather than sending.
        _messageInputField.gameObject.SetActive(false);
    }

    private void SendSystemMessage (string msg)
    {
        GameObject go = Instantiate(_messagePrefab, _messagesContainer.transform);
        go.GetComponent<TextMeshProUGUI>().text = msg;
        go.GetComponent<TextMeshProUGUI>().color = _systemTextcolor;
        // Sets the scrollbar to its 0 end after each added line, which is the bottom when the bar
        // runs bottom to top.
        Scrollbar.value = 0;
    }
    
    private void SendPlayerMessage (string msg , Friend friend)
    {
        GameObject go = Instantiate(_messagePrefab, _messagesContainer.transform);
        // Player lines carry the sender's name as a prefix, in the form "<name>: hi".
        go.GetComponent<TextMeshProUGUI>().text = friend.Name + ": " + msg;
        go.GetComponent<TextMeshProUGUI>().color = _playerTextcolor;
        Scrollbar.value = 0;
    }

    private void OnGameLobbyJoinRequested(Lobby lobby, SteamId id)
    {
        SendSystemMessage(" You are trying to connect to a lobby.");
    }
    private void OnGameMessageReceived(Lobby lobby, Friend friend , string msg)
    {
        SendPlayerMessage(msg, friend);
    }
    private void OnLobbyInvite(Friend friend, Lobby lobby)
    {
        SendSystemMessage($"{friend.Name} invited you to their lobby  ");
    }
    private void OnLobbyMemberLeave(Lobby lobby, Friend friend)
    {
        SendSystemMessage($"{friend.Name} Left the lobby");
    }
    private void OnLobbyMemberJoined(Lobby lobby, Friend friend)
    {
        SendSystemMessage($"{friend.Name} joined the lobby");
    }
    private void OnLobbyEntered(Lobby lobby)
    {
        // Stored so that ToggleChatMessages has a lobby to send typed text to.
        currentLobby = lobby;
        SendSystemMessage("You joined the lobby");
    }
    void OnLobbyCreated(Result result , Lobby lobby)
    {
        // A failed creation adds no line to the log.
        if (result != Result.OK) return;
        SendSystemMessage("Lobby has been created");
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return))
        {
            ToggleChatMessages();
        }
    }
    private void ToggleChatMessages()
    {
        if(_messageInputField.gameObject.activeSelf == true)
        {
            // Empty text is not sent, but the field still closes.
            if (!string.IsNullOrEmpty(_messageInputField.text))
            {
                currentLobby.SendChatString(_messageInputField.text);
                _messageInputField.text = "";
            }
            _messageInputField.gameObject.SetActive(false);
            // Clearing the selection takes keyboard focus off the hidden field; when the field
            // opens, selecting it lets typing go straight in.
            EventSystem.current.SetSelectedGameObject(null);
        }
        else
        {
            _messageInputField.gameObject.SetActive(true);
            EventSystem.current.SetSelectedGameObject(_messageInputField.gameObject);
        }
       
    }
}
