// The example, in the Unity host's part: scenes, prefabs, frames, and typed lines as input and other Steam users.
using System.Reflection;
using Cinemachine;
using Netcode.Transports.Facepunch;
using Steamworks;
using Steamworks.Data;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Game
{
    /// <summary>
    /// Passed into ChatManager's colour fields in Menu; the chat test checks each line's colour
    /// against these two.
    /// </summary>
    public static readonly Color32 SystemColor = new(255, 200, 0, 255), PlayerColor = new(255, 255, 255, 255);
    /// <summary>
    /// Simulated Steam users by name, with the lobby each last hosted or joined. The value is a
    /// struct tuple, so Act edits a copy and writes it back at its end.
    /// </summary>
    static readonly Dictionary<string, (Friend Friend, Lobby Lobby)> friends = new();
    static GameObject player;
    /// <summary>
    /// Counts the chat lines already echoed, so Do prints only newer ones.
    /// </summary>
    static int shown;

    public static void Main()
    {
        Start();
        // Reads commands until end of input or a line reading quit.
        for (string line; (line = Console.ReadLine()) != null && line != "quit";) Do(line);
        Application.Quit();
    }

    public static void Start()
    {
        // ToList copies first because Destroy removes from GameObject.all while it is walked.
        // Clearing Lobbies and friends restarts lobby ids at 1000 and friend ids at 2.
        GameObject.all.ToList().ForEach(UnityEngine.Object.Destroy);
        SteamMatchmaking.Lobbies.Clear();
        friends.Clear();
        shown = 0;
        var bullet = new GameObject("Bullet");
        bullet.AddComponent<Rigidbody>();
        bullet.AddComponent<NetworkObject>();
        bullet.AddComponent<BulletScript>();
        player = new GameObject("Player");
        player.AddComponent<CharacterController>();
        player.AddComponent<NetworkObject>();
        // Set writes private fields by reflection; myCamera gets the CinemachineFreeLook on the
        // same player object.
        Set(player.AddComponent<PlayerScript>(), "myCamera", player.AddComponent<CinemachineFreeLook>());
        Set(player.AddComponent<BulletsSpawner>(), "BullerPrefab", bullet);
        // These kept templates survive LoadScene, which destroys every root object not marked
        // kept.
        UnityEngine.Object.DontDestroyOnLoad(bullet);
        UnityEngine.Object.DontDestroyOnLoad(player);
        // LoadScene runs the builder stored under the scene name; a name without one throws.
        SceneManager.builders["MenuScene"] = Menu;
        SceneManager.builders["GameScene"] = () =>
        {
            Camera();
            new GameObject("Finish").AddComponent<myscript>();
        };
        SceneManager.builders["FinishScene"] = Camera;
        SceneManager.LoadScene("MenuScene");
        Frame();
    }

    static void Camera()
    {
        new GameObject("Main Camera").tag = "MainCamera";
        new GameObject("EventSystem").AddComponent<EventSystem>();
    }

    static void Menu()
    {
        var network = new GameObject("NetworkManager");
        network.AddComponent<FacepunchTransport>();
        network.AddComponent<NetworkManager>().NetworkConfig.PlayerPrefab = player;
        Camera();
        var canvas = new GameObject("Canvas");
        // The name order fixes the indexes used below, from 0 Lobby Id to 9 Chat Input. Message is
        // a child of the canvas, not of Messages, so Lines does not count it.
        var w = "Lobby Id,Join,In Lobby Menu,No Lobby Found,Start Host,Start Game,Scrollbar,Messages,Message,Chat Input".Split(',').Select(name => new GameObject(name)).ToArray();
        foreach (var g in w) g.transform.parent = canvas.transform;
        // Both start hidden, so the start command is ignored until Start Game is shown.
        w[3].SetActive(false);
        w[5].SetActive(false);
        var popUp = w[3].AddComponent<TextMeshProUGUI>();
        popUp.text = "No lobby found";
        var scrollbar = w[6].AddComponent<Scrollbar>();
        scrollbar.value = 1;
        w[8].AddComponent<TextMeshProUGUI>();
        Set(canvas.AddComponent<SteamCallbacksManager>(), "LobbyIdInputField", w[0].AddComponent<TMP_InputField>(), "JoinLobbyButton", w[1],
            "InLobbyMenu", w[2], "NoLobbyFoundPopUp", popUp, "StartHostButton", w[4], "StartGameButton", w[5]);
        Set(canvas.AddComponent<ChatManager>(), "Scrollbar", scrollbar, "_messagesContainer", w[7], "_messageInputField", w[9].AddComponent<TMP_InputField>(),
            "_systemTextcolor", SystemColor, "_playerTextcolor", PlayerColor, "_messagePrefab", w[8]);
    }

    /// <summary>
    /// Takes field names and values in pairs. These flags find only non-public instance fields
    /// declared on the target's own type; any other name gives null and a NullReferenceException.
    /// </summary>
    static void Set(object target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
        }
    }

    public static GameObject Find(string name) => GameObject.all.FirstOrDefault(g => g.name == name);

    public static IEnumerable<TextMeshProUGUI> Lines => GameObject.all.Where(g => g.transform.parent?.gameObject.name == "Messages").Select(g => g.GetComponent<TextMeshProUGUI>());

    public static void Frame(params object[] pressed)
    {
        // Pressed input lasts only this frame, because Application.Frame clears it at the end. At
        // 0.02 s per frame there are 50 frames a second.
        Input.pressed.UnionWith(pressed);
        Application.Frame(0.02f);
    }

    public static void Do(string line)
    {
        // An unknown command changes nothing, but new lines are still echoed.
        var words = line.Split(' ');
        var text = string.Join(' ', words.Skip(1));
        var manager = SteamCallbacksManager.Instance;
        switch (words[0])
        {
            // Click calls the handler only when the named button exists and is active.
            case "host": Click("Start Host", manager.StartHost); break;
            case "join":
                Find("Lobby Id").GetComponent<TMP_InputField>().text = text;
                Click("Join", manager.JoinLobbyWithId);
                break;
            case "start": Click("Start Game", manager.StartGame); break;
            case "finish": Click("Finish", () => Find("Finish").GetComponent<myscript>().OnClicik()); break;
            case "say":
                // Return opens the chat input, the text is typed into it, and a second Return
                // sends it.
                Frame(KeyCode.Return);
                Find("Chat Input").GetComponent<TMP_InputField>().text = text;
                Frame(KeyCode.Return);
                break;
            case "move":
                // Falls through to wait, which reads the seconds from the last word.
                Input.axes["Horizontal"] = float.Parse(words[1]);
                Input.axes["Vertical"] = float.Parse(words[2]);
                goto case "wait";
            case "wait":
                // Seconds are rounded to frames at 50 per second: wait 4.9 runs 245 frames and
                // wait 0.02 runs one. The axes are reset afterwards.
                for (int i = (int)MathF.Round(float.Parse(words[^1]) * 50); i > 0; i--) Frame();
                Input.axes.Clear();
                break;
            case "look": GameObject.FindGameObjectWithTag("MainCamera").transform.rotation = Quaternion.Euler(0, float.Parse(text), 0); break;
            case "fire": Frame(1); break;
            case "friend": Act(words[1], words[2], string.Join(' ', words.Skip(3))); break;
            case "accept": Act(words[1], "accepted", ""); break;
            case "show": Show(); break;
        }
        var lines = Lines.ToList();
        foreach (var l in lines.Skip(shown)) Console.WriteLine(l.text);
        shown = lines.Count;
    }

    static void Click(string button, Action handler)
    {
        if (Find(button)?.activeSelf == true) handler();
    }

    static void Act(string name, string act, string text)
    {
        // A new name gets Steam id 2 plus the friend count, after Me at 1, and a default lobby
        // with id 0.
        if (!friends.TryGetValue(name, out var f)) f.Friend = new(2 + (ulong)friends.Count, name);
        switch (act)
        {
            case "hosts":
                // The first lobby hosted after Start gets id 1000.
                f.Lobby = SteamMatchmaking.Host(f.Friend, 5);
                Console.WriteLine($"{name} hosts lobby {f.Lobby.Id}");
                break;
            case "joins":
                // When the local player is in no lobby, the default lobby has no state, so Enter
                // returns null.
                f.Lobby = SteamCallbacksManager.Instance.CurrentLobby ?? default;
                f.Lobby.Enter(f.Friend);
                break;
            case "leaves": f.Lobby.Leave(f.Friend); break;
            case "says": f.Lobby.Say(f.Friend, text); break;
            // These two fire the Steam callbacks as Steam would for the local player; with no
            // subscriber, nothing happens.
            case "invites": SteamMatchmaking.OnLobbyInvite?.Invoke(f.Friend, f.Lobby); break;
            case "starts": f.Lobby.SetData("GameState", "Started"); break;
            case "accepted": SteamFriends.OnGameLobbyJoinRequested?.Invoke(f.Lobby, f.Friend.Id); break;
        }
        friends[name] = f;
    }

    static void Show()
    {
        var network = NetworkManager.Singleton;
        var lobby = SteamCallbacksManager.Instance.CurrentLobby ?? default;
        // Without a current lobby, this prints id 0, 0 members and an empty GameState.
        Console.WriteLine($"{SceneManager.GetActiveScene().name}; server {network.IsServer}, client {network.IsClient}; lobby {lobby.Id}, {lobby.MemberCount} members, GameState {lobby.GetData("GameState")}");
        foreach (var g in GameObject.all.Where(g => g.GetComponent<NetworkObject>()?.IsSpawned == true)) Console.WriteLine($"{g.name} at {g.transform.position}, facing {g.transform.eulerAngles.y:0}");
        foreach (var g in new[] { "Start Host", "Start Game", "No Lobby Found" }.Select(Find)) Console.WriteLine($"{g.name}: {(g.activeSelf ? "shown" : "hidden")} {g.GetComponent<TextMeshProUGUI>()?.text}");
    }
}
