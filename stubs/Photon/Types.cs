// Stand-in for Photon PUN's small types (Exit Games): players, rooms, lobbies, room options, server settings, the
// serialization stream, the RPC attribute and target enum, and the authentication values LoginManager hands to PUN.
using System;
using System.Collections.Generic;

/// <summary>
/// Declares bare Photon types with fewer members than PUN's: two RPC targets only, and a
/// PhotonMessageInfo without PUN's sender, view or timestamp.
/// </summary>
public enum PhotonTargets { All, AllBufferedViaServer }

public enum ConnectionState { Disconnected, Connecting, Connected }

public enum LobbyType { Default, SqlLobby }

public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
}

public class PhotonPlayer
{
    public readonly bool IsLocal;
    public string NickName;
    public int ID { get; internal set; }

    internal PhotonPlayer(bool isLocal, string nickName)
    {
        IsLocal = isLocal;
        NickName = nickName;
        ID = -1;
    }
}

public class RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly string lobby;
    internal string level;
    int lastActor;

    internal RoomInfo(string name, string lobby, byte maxPlayers)
    {
        Name = name;
        this.lobby = lobby;
        MaxPlayers = maxPlayers;
        IsOpen = true;
    }

    public string Name { get; private set; }
    public byte MaxPlayers { get; private set; }
    public bool IsOpen { get; set; }
    public int PlayerCount { get { return players.Count; } }
    internal bool HasSpace { get { return IsOpen && (MaxPlayers == 0 || players.Count < MaxPlayers); } }

    internal void Add(PhotonPlayer p)
    {
        p.ID = ++lastActor;
        players.Add(p);
    }
}

public class Room : RoomInfo
{
    internal Room(string name, string lobby, byte maxPlayers) : base(name, lobby, maxPlayers)
    {
    }
}

public class ServerSettings : UnityEngine.ScriptableObject
{
    public string AppID = "";
}

// Written by the owner of a view and read back by its copies (a test can write, set isWriting = false and read).
public class PhotonStream
{
    readonly Queue<object> data = new Queue<object>();
    public bool isWriting;
    public bool isReading { get { return !isWriting; } }

    public PhotonStream(bool write)
    {
        isWriting = write;
    }

    internal PhotonStream(object[] sent) : this(false)
    {
        Array.ForEach(sent, data.Enqueue);
    }

    internal object[] Sent { get { return data.ToArray(); } }

    public void SendNext(object obj) { data.Enqueue(obj); }
    /// <summary>
    /// Neither call checks isWriting here; PUN logs an error for sending on a reading stream or for
    /// receiving on a writing one, and that receive gives null.
    /// </summary>
    public object ReceiveNext() { return data.Dequeue(); }
}

public struct PhotonMessageInfo
{
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

namespace ExitGames.Client.Photon
{
    public enum CustomAuthenticationType { Custom }

    public class AuthenticationValues
    {
        public CustomAuthenticationType AuthType;
        public string AuthGetParameters = "";

        public void AddAuthParameter(string key, string value)
        {
            AuthGetParameters += (AuthGetParameters.Length > 0 ? "&" : "") + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
        }
    }
}

namespace UnityEngine
{
    public enum NetworkDisconnection { LostConnection, Disconnected }
}
