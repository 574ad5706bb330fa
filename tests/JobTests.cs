// The jobs, through the example; one class, so the tests run one at a time.
using Cinemachine;
using Netcode.Transports.Facepunch;
using Steamworks;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Each test starts over through Game.Start, so lobby ids begin at 1000 and Guest gets Steam id
    /// 2.
    /// </summary>
    public JobTests() => Game.Start();

    static void Do(params string[] lines) => Array.ForEach(lines, Game.Do);
    static NetworkManager Network => NetworkManager.Singleton;
    /// <summary>
    /// Each test hosts at most one lobby, so this is that lobby's state.
    /// </summary>
    static Steamworks.Data.LobbyState Lobby => SteamMatchmaking.Lobbies.Values.Last();
    /// <summary>
    /// SingleOrDefault throws if two spawned objects carry T, so each test must leave at most one.
    /// </summary>
    static GameObject Spawned<T>() => GameObject.all.SingleOrDefault(g => g.GetComponent<T>() != null && g.GetComponent<NetworkObject>().IsSpawned);
    /// <summary>
    /// The Steam id the transport is pointed at.
    /// </summary>
    static ulong Target => Game.Find("NetworkManager").GetComponent<FacepunchTransport>().targetSteamId;
    static TextMeshProUGUI PopUp => Game.Find("No Lobby Found").GetComponent<TextMeshProUGUI>();

    [Fact]
    public void HostCreatesFriendsOnlyLobby()
    {
        Do("host");
        Assert.Equal("Random Cool Lobby", Lobby.Data["name"]);
        Assert.True(Lobby.FriendsOnly && Lobby.Joinable);
        Assert.False(Game.Find("Start Host").activeSelf);
        Assert.True(Game.Find("Start Game").activeSelf);
        // Hosting adds exactly these two system lines.
        Assert.Equal(["Lobby has been created", "You joined the lobby"], Game.Lines.Select(l => l.text));
    }

    [Fact]
    public void JoinByIdEntersFriendsLobby()
    {
        // Guest's lobby is 1000, the first lobby after Start.
        Do("friend Guest hosts", "join 1000");
        Assert.Contains(SteamClient.Me, Lobby.Members);
        // The transport targets the lobby owner, which is its first member.
        Assert.Equal(Lobby.Members[0].Id.Value, Target);
        Assert.Equal("You Joined the lobby ", PopUp.text);
    }

    [Fact]
    public void AcceptJoinsFriendsGame()
    {
        // accept fires the join request for Guest's lobby.
        Do("friend Guest hosts", "accept Guest");
        Assert.Equal(Lobby.Members[0].Id.Value, Target);
        Assert.Contains(SteamClient.Me, Lobby.Members);
    }

    [Fact]
    public void StartGameHostsGameScene()
    {
        // wait 0.02 runs one frame, letting the game scene's behaviours Start.
        Do("host", "start", "wait 0.02");
        Assert.True(Network.IsServer);
        Assert.Equal("Started", Lobby.Data["GameState"]);
        Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        Assert.Equal(100, Spawned<PlayerScript>().GetComponent<CinemachineFreeLook>().Priority);
    }

    [Fact]
    public void ClientFollowsStartedLobby()
    {
        Do("friend Guest hosts", "accept Guest");
        // Setting data as a member fires OnLobbyDataChanged. Waiting must not start the client,
        // while Started must.
        SteamCallbacksManager.Instance.CurrentLobby.Value.SetData("GameState", "Waiting");
        Assert.False(Network.IsClient);
        Do("friend Guest starts");
        Assert.True(Network.IsClient && !Network.IsServer);
    }

    [Fact]
    public void ChatSendsAndShowsLines()
    {
        Do("host");
        var field = Game.Find("Chat Input");
        // The first Return opens and selects the input; the second sends the text, hides the input
        // and deselects it.
        Game.Frame(KeyCode.Return);
        Assert.True(field.activeSelf);
        Assert.Same(field, EventSystem.current.currentSelectedGameObject);
        field.GetComponent<TMP_InputField>().text = "hi";
        Game.Frame(KeyCode.Return);
        Assert.False(field.activeSelf);
        Assert.Null(EventSystem.current.currentSelectedGameObject);
        Do("friend Guest joins", "friend Guest says yo", "friend Guest leaves");
        // Skip(2) passes the two hosting lines. Chat lines use PlayerColor, while joins and leaves
        // use SystemColor.
        Assert.Equal([("Me: hi", Game.PlayerColor), ("Guest joined the lobby", Game.SystemColor), ("Guest: yo", Game.PlayerColor),
            ("Guest Left the lobby", Game.SystemColor)], Game.Lines.Skip(2).Select(l => (l.text, l.color)));
        Assert.Equal(0, Game.Find("Scrollbar").GetComponent<Scrollbar>().value);
    }

    [Fact]
    public void MenuIgnoresBadInput()
    {
        // say with no text and a non-numeric id add no line and keep the pop-up hidden; an unknown
        // numeric id shows it.
        Do("host", "say", "join abc");
        Assert.Equal(2, Game.Lines.Count());
        Assert.False(PopUp.gameObject.activeSelf);
        Do("join 999");
        Assert.True(PopUp.gameObject.activeSelf);
        Assert.Equal("No lobby found", PopUp.text);
    }

    [Fact]
    public void MoveWalksRelativeToCamera()
    {
        // The camera turns to yaw 90, then input (1, 0) runs for one second, 50 frames. The player
        // should end near yaw 180, about five units toward negative z, on the ground.
        Do("host", "start", "look 90", "move 1 0 1");
        var player = Spawned<PlayerScript>().transform;
        Assert.InRange(player.eulerAngles.y, 179, 181);
        Assert.InRange(player.position.z, -6, -4);
        Assert.InRange(player.position.x, 0, 1);
        Assert.Equal(0, player.position.y);
    }

    [Theory]
    [InlineData("host", "start")]
    [InlineData("friend Guest hosts", "accept Guest", "friend Guest starts")]
    public void FireSpawnsBulletForward(params string[] setup)
    {
        Do(setup);
        // Half a second of movement, 25 frames, then one frame with mouse button 1 down.
        Do("move 1 0 0.5", "fire");
        var player = Spawned<PlayerScript>().transform;
        var bullet = Spawned<BulletScript>();
        Assert.Equal(player.position, bullet.transform.position);
        Assert.Equal(player.forward, bullet.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void BulletDespawnsAfterFiveSeconds()
    {
        // At 4.9 s, 245 frames, the bullet remains; 10 more frames pass five seconds, and it is
        // gone.
        Do("host", "start", "fire", "wait 4.9");
        Assert.NotNull(Spawned<BulletScript>());
        Do("wait 0.2");
        Assert.Null(Spawned<BulletScript>());
    }

    [Fact]
    public void FinishLoadsFinishScene()
    {
        Do("host", "start", "finish");
        Assert.Equal("FinishScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void QuitLeavesLobbyAndShutsDown()
    {
        Do("host", "start");
        // Quit sends OnApplicationQuit to every live behaviour.
        Application.Quit();
        Assert.DoesNotContain(SteamClient.Me, Lobby.Members);
        Assert.False(Network.IsServer || Network.IsClient);
    }

    [Fact]
    public void FirstLobbyManagerPersists()
    {
        var first = SteamCallbacksManager.Instance;
        // Reloading the menu builds a second manager; the first must stay, and the second must not
        // remain.
        SceneManager.LoadScene("MenuScene");
        Assert.Same(first, SteamCallbacksManager.Instance);
        Assert.Single(GameObject.all, g => g.GetComponent<SteamCallbacksManager>() != null);
    }
}
