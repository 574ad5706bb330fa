// Stand-in for Steam through Facepunch.Steamworks: lobbies, their members, data and chat, kept in this process by id.
using Steamworks.Data;

namespace Steamworks
{
    public enum Result { OK = 1 }

    public record struct SteamId(ulong Value)
    {
        public static implicit operator SteamId(ulong value) => new(value);
        public static implicit operator ulong(SteamId id) => id.Value;
        public override string ToString() => Value.ToString();
    }

    public record struct Friend(SteamId Id, string Name);

    public static class SteamClient
    {
        public static readonly Friend Me = new(1, "Me");
    }

    public static class SteamFriends
    {
        public static Action<Lobby, SteamId> OnGameLobbyJoinRequested;
    }

    public static class SteamMatchmaking
    {
        public static readonly Dictionary<ulong, LobbyState> Lobbies = new();
        public static Action<Result, Lobby> OnLobbyCreated;
        public static Action<Lobby> OnLobbyEntered, OnLobbyDataChanged;
        public static Action<Lobby, Friend> OnLobbyMemberJoined, OnLobbyMemberLeave;
        public static Action<Friend, Lobby> OnLobbyInvite;
        public static Action<Lobby, Friend, string> OnChatMessage;

        public static Lobby Host(Friend owner, int maxMembers)
        {
            // Lobby ids count up from 1000 here; Steam gives 64-bit ids.
            var lobby = new Lobby { Id = 1000 + (ulong)Lobbies.Count };
            Lobbies[lobby.Id] = new LobbyState { Max = maxMembers, Members = { owner } };
            return lobby;
        }

        /// <summary>
        /// Completes at once with Me as owner, firing both callbacks before it returns; Steam
        /// creates the lobby asynchronously.
        /// </summary>
        public static Task<Lobby?> CreateLobbyAsync(int maxMembers)
        {
            var lobby = Host(SteamClient.Me, maxMembers);
            OnLobbyCreated?.Invoke(Result.OK, lobby);
            OnLobbyEntered?.Invoke(lobby);
            return Task.FromResult<Lobby?>(lobby);
        }

        public static Task<Lobby?> JoinLobbyAsync(SteamId lobbyId) => new Lobby { Id = lobbyId }.Join();
    }
}

namespace Steamworks.Data
{
    public class LobbyState
    {
        public int Max;
        public bool FriendsOnly, Joinable;
        public List<Friend> Members = new();
        public Dictionary<string, string> Data = new();
    }

    public struct Lobby
    {
        public SteamId Id;
        public LobbyState State => SteamMatchmaking.Lobbies.GetValueOrDefault(Id);
        public int MemberCount => State?.Members.Count ?? 0;
        public Friend Owner => State.Members[0];
        bool Mine => State?.Members.Contains(SteamClient.Me) == true;

        public Lobby? Enter(Friend friend)
        {
            if (State == null || MemberCount >= State.Max) return null;
            State.Members.Add(friend);
            if (friend == SteamClient.Me) SteamMatchmaking.OnLobbyEntered?.Invoke(this);
            else if (Mine) SteamMatchmaking.OnLobbyMemberJoined?.Invoke(this, friend);
            return this;
        }

        public Task<Lobby?> Join() => Task.FromResult(Enter(SteamClient.Me));
        public void Leave() => Leave(SteamClient.Me);

        public void Leave(Friend friend)
        {
            if (State.Members.Remove(friend) && Mine) SteamMatchmaking.OnLobbyMemberLeave?.Invoke(this, friend);
        }

        public string GetData(string key) => State?.Data.GetValueOrDefault(key) ?? "";

        /// <summary>
        /// Anyone can set data here, and the call always succeeds; Steam lets only the lobby owner
        /// set lobby data.
        /// </summary>
        public bool SetData(string key, string value)
        {
            State.Data[key] = value;
            if (Mine) SteamMatchmaking.OnLobbyDataChanged?.Invoke(this);
            return true;
        }

        public bool SetFriendsOnly() => State.FriendsOnly = true;

        public bool SetJoinable(bool joinable) => State.Joinable = joinable;

        public bool SendChatString(string message) => Say(SteamClient.Me, message);

        public bool Say(Friend friend, string message)
        {
            if (State?.Members.Contains(friend) != true) return false;
            if (Mine) SteamMatchmaking.OnChatMessage?.Invoke(this, friend, message);
            return true;
        }
    }
}
