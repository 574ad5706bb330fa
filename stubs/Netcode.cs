// Stand-in for Netcode for GameObjects: this process plays the local peer, and the server's part for it.
using UnityEngine;

namespace Unity.Netcode;

public class NetworkConfig
{
    public GameObject PlayerPrefab;
}

public class NetworkSceneManager
{
    public void LoadScene(string sceneName, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
    {
        if (NetworkManager.Singleton.IsServer) UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
    }
}

public class NetworkManager : MonoBehaviour
{
    public static NetworkManager Singleton { get; private set; }
    public NetworkConfig NetworkConfig = new();
    public NetworkSceneManager SceneManager { get; } = new();
    public bool IsServer { get; private set; }
    public bool IsClient { get; private set; }
    public ulong LocalClientId { get; private set; }

    void OnEnable()
    {
        if (Singleton != null) return;
        Singleton = this;
        DontDestroyOnLoad(gameObject);
    }

    public bool StartHost()
    {
        IsServer = true;
        return Connect(0);
    }

    /// <summary>
    /// Every client gets id 1 and spawns its own player at once; in Netcode, the server assigns the
    /// id and spawns the player.
    /// </summary>
    public bool StartClient() => Connect(1);

    bool Connect(ulong clientId)
    {
        IsClient = true;
        LocalClientId = clientId;
        Instantiate(NetworkConfig.PlayerPrefab, default, default).GetComponent<NetworkObject>().Spawn();
        return true;
    }

    /// <summary>
    /// Only the flags are cleared here; Netcode also despawns objects and disconnects.
    /// </summary>
    public void Shutdown() => IsServer = IsClient = false;
}

public class NetworkObject : Component
{
    public bool IsSpawned { get; private set; }
    public ulong OwnerClientId { get; private set; }

    public void Spawn()
    {
        IsSpawned = true;
        OwnerClientId = NetworkManager.Singleton.LocalClientId;
        DontDestroyOnLoad(gameObject);
    }

    public void Despawn() => Destroy(gameObject);
}

public class NetworkBehaviour : MonoBehaviour
{
    public bool IsOwner => GetComponent<NetworkObject>() is { IsSpawned: true } n && n.OwnerClientId == NetworkManager.Singleton.LocalClientId;
    public bool IsServer => NetworkManager.Singleton.IsServer;
}

public class ServerRpcAttribute : System.Attribute
{
    public bool RequireOwnership = true;
}
