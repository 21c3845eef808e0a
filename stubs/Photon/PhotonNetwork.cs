// Stand-in for Photon PUN's PhotonNetwork (Exit Games): an in-process server with one local client. Lobbies and rooms
// are lists held here; the server's answers (OnConnectedToMaster, OnJoinedLobby, OnJoinedRoom, the join/create failures)
// reach every live script on the next frame; a connect with no answer fails after 10 s. In a room, the observed scripts
// of each view are serialized sendRateOnSerialize times a second (PhotonView.HostSent). The master's LoadLevel is the
// room's level, which a joiner loads when automaticallySyncScene is on. Host API: ServerReachable, Ping, HostAddRoom,
// HostAddPlayer, HostInstantiate, HostRemovePlayer (its objects are destroyed).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class PhotonNetwork
{
    // Host: false makes the server silent (connects and requests are never answered); Ping is the round-trip time in ms.
    public static bool ServerReachable;
    public static int Ping;
    public static bool autoJoinLobby, automaticallySyncScene;
    public static int sendRate, sendRateOnSerialize;
    public static AuthenticationValues AuthValues;
    public static ServerSettings PhotonServerSettings;
    public static PhotonPlayer player { get; private set; }
    public static Room room { get; private set; }
    public static ConnectionState connectionState { get; private set; }
    internal static Dictionary<int, PhotonView> views;
    static List<Room> rooms;
    static string lobby;
    static bool inLobby;
    static int pending, session, lastViewId;
    static float connectTimeout, nextSerialize;

    static PhotonNetwork()
    {
        Engine.Resetting += Clear;
        Engine.FrameEnded += Tick;
        Clear();
    }

    static void Clear()
    {
        ServerReachable = autoJoinLobby = true;
        automaticallySyncScene = false;
        sendRate = 20;
        sendRateOnSerialize = 10;
        AuthValues = null;
        PhotonServerSettings = ScriptableObject.CreateInstance<ServerSettings>();
        PhotonServerSettings.name = "PhotonServerSettings";
        player = new PhotonPlayer(true, "");
        room = null;
        connectionState = ConnectionState.Disconnected;
        views = new Dictionary<int, PhotonView>();
        rooms = new List<Room>();
        lobby = "";
        inLobby = false;
        pending = lastViewId = Ping = 0;
        nextSerialize = 0f;
        session++;
    }

    public static bool connected { get { return connectionState == ConnectionState.Connected; } }
    public static bool connectedAndReady { get { return connected && pending == 0; } }
    public static bool isMasterClient { get { return room != null && room.players[0] == player; } }
    public static string playerName { get { return player.NickName; } set { player.NickName = value; } }

    public static int GetPing() { return Ping; }

    public static void ConnectUsingSettings(string gameVersion)
    {
        if (connectionState != ConnectionState.Disconnected)
        {
            Debug.LogError("ConnectUsingSettings: already " + connectionState + ".");
            return;
        }
        connectionState = ConnectionState.Connecting;
        connectTimeout = Time.time + 10f;
        Answer(() =>
        {
            connectionState = ConnectionState.Connected;
            if (autoJoinLobby) EnterLobby(null);
            else Engine.Broadcast("OnConnectedToMaster");
        });
    }

    public static void Disconnect()
    {
        if (connectionState == ConnectionState.Disconnected)
        {
            return;
        }
        if (room != null)
        {
            room.players.Remove(player);
            if (room.players.Count == 0) rooms.Remove(room);
            room = null;
            player.ID = -1;
        }
        connectionState = ConnectionState.Disconnected;
        inLobby = false;
        lobby = "";
        pending = 0;
        session++;
        Engine.Later(() => Engine.Broadcast("OnDisconnectedFromPhoton"));
    }

    public static void JoinLobby(TypedLobby typedLobby)
    {
        if (OnMaster("JoinLobby")) Answer(() => EnterLobby(typedLobby));
    }

    // The open rooms of the lobby the client is in (none outside a lobby).
    public static RoomInfo[] GetRoomList()
    {
        return inLobby ? rooms.Where(r => r.lobby == lobby && r.IsOpen).ToArray<RoomInfo>() : new RoomInfo[0];
    }

    public static void JoinRoom(string roomName)
    {
        if (OnMaster("JoinRoom")) Answer(() =>
        {
            Room r = rooms.Find(x => x.Name == roomName);
            if (r != null && r.HasSpace) Enter(r);
            else Engine.Broadcast("OnPhotonJoinRoomFailed");
        });
    }

    public static void JoinRandomRoom()
    {
        if (OnMaster("JoinRandomRoom")) Answer(() =>
        {
            Room r = rooms.Find(x => x.lobby == lobby && x.HasSpace);
            if (r != null) Enter(r);
            else Engine.Broadcast("OnPhotonRandomJoinFailed");
        });
    }

    // A null name gets a generated one; a null lobby means the lobby in use.
    public static void CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (OnMaster("CreateRoom")) Answer(() =>
        {
            string name = roomName ?? Guid.NewGuid().ToString("N");
            if (rooms.Exists(x => x.Name == name))
            {
                Engine.Broadcast("OnPhotonCreateRoomFailed");
                return;
            }
            var r = new Room(name, typedLobby != null ? typedLobby.Name : lobby, roomOptions != null ? roomOptions.MaxPlayers : (byte)0);
            rooms.Add(r);
            Enter(r);
        });
    }

    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && isMasterClient)
        {
            room.level = levelName;
        }
        SceneManager.LoadScene(levelName);
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
    {
        return Spawn(prefabName, position, rotation, room != null ? player.ID : 0);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("InstantiateSceneObject(" + prefabName + "): only the master client can instantiate scene objects.");
            return null;
        }
        return Spawn(prefabName, position, rotation, 0);
    }

    public static void Destroy(PhotonView targetView)
    {
        if (room != null && !targetView.isMine && !isMasterClient)
        {
            Debug.LogError("PhotonNetwork.Destroy: view " + targetView.viewID + " is not ours.");
            return;
        }
        UnityEngine.Object.Destroy(targetView.gameObject);
    }

    // Host: a room made by other clients, with that many (remote) players in it and the level its master loaded.
    public static Room HostAddRoom(string name, string lobby, int maxPlayers, int players, string level = null)
    {
        var r = new Room(name, lobby ?? "", (byte)maxPlayers) { level = level };
        for (int i = 0; i < players; i++)
        {
            r.Add(new PhotonPlayer(false, "Player " + (i + 1)));
        }
        rooms.Add(r);
        return r;
    }

    // Host: another client joins / leaves the room the local player is in.
    public static PhotonPlayer HostAddPlayer(string nickName)
    {
        if (room == null) throw new InvalidOperationException("HostAddPlayer: the local player is in no room.");
        var p = new PhotonPlayer(false, nickName);
        room.Add(p);
        Tell("OnPhotonPlayerConnected", p);
        return p;
    }

    // Host: another player's client instantiates a prefab: the copy here is owned by that player.
    public static GameObject HostInstantiate(PhotonPlayer p, string prefabName, Vector3 position, Quaternion rotation)
    {
        return Spawn(prefabName, position, rotation, p.ID);
    }

    public static void HostRemovePlayer(PhotonPlayer p)
    {
        if (room != null && !p.IsLocal && room.players.Remove(p))
        {
            foreach (PhotonView v in views.Values.Where(x => x && x.ownerId == p.ID).ToList())
            {
                UnityEngine.Object.Destroy(v.gameObject);
            }
            Tell("OnPhotonPlayerDisconnected", p);
        }
    }

    // Next frame, to the scripts that take the player and to those that take nothing.
    static void Tell(string message, PhotonPlayer p)
    {
        Engine.Later(() =>
        {
            Engine.Broadcast(message, p);
            Engine.Broadcast(message);
        });
    }

    internal static PhotonPlayer PlayerWithId(int id)
    {
        return room != null && id != 0 ? room.players.Find(p => p.ID == id) : null;
    }

    internal static int NewViewId()
    {
        do
        {
            lastViewId++;
        }
        while (views.ContainsKey(lastViewId));
        return lastViewId;
    }

    internal static bool CanSend(string methodName)
    {
        if (room != null)
        {
            return true;
        }
        Debug.LogError("RPC " + methodName + " not sent: " + (connected ? "not in a room." : "not connected."));
        return false;
    }

    // Copies the prefab registered in Resources; the copy's view gets a new id and the owner before its Awake runs.
    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int ownerId)
    {
        var prefab = Resources.Load(prefabName) as GameObject;
        PhotonView view = prefab != null ? prefab.GetComponent<PhotonView>() : null;
        if (view == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab with a PhotonView named " + prefabName + " in Resources.");
            return null;
        }
        int id = view.viewID, oid = view.ownerId;
        view.viewID = NewViewId();
        view.ownerId = ownerId;
        try
        {
            return UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            view.viewID = id;
            view.ownerId = oid;
        }
    }

    // Each frame: a connect left unanswered fails after its timeout; in a room, the views are serialized at the send rate.
    static void Tick()
    {
        if (connectionState == ConnectionState.Connecting && Time.time >= connectTimeout)
        {
            connectionState = ConnectionState.Disconnected;
            Engine.Broadcast("OnFailedToConnectToPhoton");
        }
        if (room == null || Time.time < nextSerialize)
        {
            return;
        }
        nextSerialize = Time.time + 1f / sendRateOnSerialize;
        foreach (PhotonView v in views.Values.Where(x => x && x.gameObject.activeInHierarchy).ToList())
        {
            v.Serialize();
        }
    }

    static bool OnMaster(string op)
    {
        if (connected && room == null)
        {
            return true;
        }
        Debug.LogError(op + " failed: " + (connected ? "already in a room." : "not connected to the master server."));
        return false;
    }

    static void Answer(Action answer)
    {
        if (!ServerReachable)
        {
            return;
        }
        int s = session;
        pending++;
        Engine.Later(() =>
        {
            if (s != session) return;
            pending--;
            answer();
        });
    }

    static void EnterLobby(TypedLobby typedLobby)
    {
        lobby = typedLobby != null ? typedLobby.Name : "";
        inLobby = true;
        Engine.Broadcast("OnJoinedLobby");
    }

    static void Enter(Room r)
    {
        r.Add(player);
        room = r;
        inLobby = false;
        if (automaticallySyncScene && r.level != null)
        {
            SceneManager.LoadScene(r.level);
        }
        Engine.Broadcast("OnJoinedRoom");
    }
}
