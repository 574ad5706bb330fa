/*
 * Keeps one persistent object that drives the Steam lobby and Netcode startup. On the host,
 * StartHost creates a lobby of up to five members. OnLobbyCreated then makes it friends-only and
 * joinable and swaps the host button for the start button. StartGame starts the Netcode host,
 * marks GameState as Started and loads the game scene. Clients join through an invite, which calls
 * StartClient, or through a typed id via JoinLobbyWithId; both paths point the Facepunch transport
 * at a Steam id, and LobbyDataChanged starts the client once GameState is Started.
 */
using Steamworks;
using Steamworks.Data;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using Netcode.Transports.Facepunch;
using UnityEngine;

public class SteamCallbacksManager : MonoBehaviour
{
    public static SteamCallbacksManager Instance { get; private set; }

    FacepunchTransport transport;
    [SerializeField] TMP_InputField LobbyIdInputField;
    [SerializeField] GameObject JoinLobbyButton;
    [SerializeField] GameObject InLobbyMenu;
    [SerializeField] TextMeshProUGUI NoLobbyFoundPopUp;
    [SerializeField] GameObject StartHostButton, StartGameButton;

    public Lobby? CurrentLobby { get; private set; }
    public List<Lobby> Lobbies { get; private set; } = new List<Lobby>(100);


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A later copy destroys itself, so only the first instance stays and survives scene
            // loads.
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEntered;
        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequested;
        SteamMatchmaking.OnLobbyDataChanged += LobbyDataChanged;
    }
    private void OnDestroy()
    {
        SteamMatchmaking.OnLobbyCreated -= OnLobbyCreated;
        SteamMatchmaking.OnLobbyEntered -= OnLobbyEntered;
        SteamMatchmaking.OnLobbyDataChanged -= LobbyDataChanged;
        SteamFriends.OnGameLobbyJoinRequested -= OnGameLobbyJoinRequested;
    }

    public async void StartHost()
    {
        CurrentLobby = await SteamMatchmaking.CreateLobbyAsync(5);
    }

    public void StartClient(Lobby lobby, SteamId id)
    {
        transport = NetworkManager.Singleton.gameObject.GetComponent<FacepunchTransport>();
        transport.targetSteamId = id;
        lobby.Join();
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }
    private void Disconnect()
    {
        // Leaves the recorded lobby if there is one, then shuts down Netcode only while a
        // NetworkManager still exists.
        CurrentLobby?.Leave();
        if (NetworkManager.Singleton == null) return;
        NetworkManager.Singleton.Shutdown();
    }

    void LobbyDataChanged(Lobby lobby)
    {
        // The host already runs as server, so its own data change does not start a client.
        if (NetworkManager.Singleton.IsServer) return;

        if(lobby.GetData("GameState").Equals("Started"))
        {
            NetworkManager.Singleton.StartClient();
        }
    }

    public async void JoinLobbyWithId()
    {
        // Text that is not a whole unsigned number ends the method with no message.
        if (!ulong.TryParse(LobbyIdInputField.text, out var id)) return;
        Lobby? lobby = await SteamMatchmaking.JoinLobbyAsync(id);
        Debug.Log(lobby);

        // A missing lobby, or one with no members, is reported as not found.
        if (!lobby.HasValue || lobby.Value.MemberCount < 1)
        {
            NoLobbyFoundPopUp.gameObject.SetActive(true);
            NoLobbyFoundPopUp.text = "No lobby found";
            Debug.Log("asd");
        }
        else
        {
            // Once the game starts, the client will connect to the lobby owner's Steam id.
            NetworkManager.Singleton.GetComponent<FacepunchTransport>().targetSteamId = lobby.Value.Owner.Id;
            NoLobbyFoundPopUp.gameObject.SetActive(true);
            NoLobbyFoundPopUp.text = "You Joined the lobby ";
        }
        
    }

    public void StartGame()
    {
        // The host starts first, so IsServer is already true when this machine sees the GameState
        // change, and LobbyDataChanged returns early.
        NetworkManager.Singleton.StartHost();
        CurrentLobby?.SetData("GameState", "Started");
        NetworkManager.Singleton.SceneManager.LoadScene("GameScene", UnityEngine.SceneManagement.LoadSceneMode.Single);
    }

    private void OnGameLobbyJoinRequested(Lobby lobby, SteamId id)
    {
        StartClient(lobby, id);
    }

    private void OnLobbyEntered(Lobby lobby)
    {
        CurrentLobby = lobby;
        Debug.Log(lobby.Id);
    }

    private void OnLobbyCreated(Result result, Lobby lobby)
    {
        if (result != Result.OK)
        {
            Debug.LogError($"Lobby couldn't be created!, {result}", this);
            return;
        }

        lobby.SetFriendsOnly();
        lobby.SetData("name", "Random Cool Lobby");
        lobby.SetJoinable(true);
        StartHostButton.SetActive(false);
        StartGameButton.SetActive(true);
    }
}
