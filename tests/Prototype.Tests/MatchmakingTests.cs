/*
 * Tests the matchmaking that the NetworkManager in "05LaunchScene" runs for each game mode. Each
 * test prepares the in-process server through PhotonNetwork's Host helpers, its reachability or
 * the ping, then loads the launch scene and advances Engine time until a condition holds. The
 * checks cover the room that is created or joined and its size, the scene that the master or a
 * joiner ends in, the return to login when the server can't be reached, quitting on Escape, and
 * how PhotonView ownership decides what Demo2DJumpAndRun and TrapManager do.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Prototype.Tests
{
    public class MatchmakingTests : GameTest
    {
        // The launch scene the menus load ("05LaunchScene"): its NetworkManager starts matchmaking.
        static void Launch(int mode)
        {
            // The static mode is set before the scene loads, so the NetworkManager that the scene
            // builds finds it already in place.
            NetworkManager.gameMode = mode;
            Engine.AddScene("05LaunchScene", () => new GameObject("NetworkManager").AddComponent<NetworkManager>());
            SceneManager.LoadScene("05LaunchScene");
            // One frame lets the new NetworkManager start before the caller begins polling.
            Engine.Step();
        }

        static void Step(Func<bool> done)
        {
            // Fails the test unless done turns true within 1 second of engine time (the same
            // seconds that Engine.Run takes).
            Assert.True(Engine.RunUntil(done, 1));
        }

        // A client of the in-process server that made a room of its own (the master).
        static void HostRoom()
        {
            PhotonNetwork.ConnectUsingSettings("1");
            Step(() => PhotonNetwork.connectedAndReady);
            // The room is created only after connectedAndReady is true, so the join happens on a
            // connection that is already ready.
            PhotonNetwork.CreateRoom(null, null, null);
            Step(() => PhotonNetwork.room != null);
        }

        /// <summary>
        /// Data is mode, expected MaxPlayers, the isFirst value expected afterwards, and the scene.
        /// For example, mode 3 must end as master in a 2-player room in "MonkeyRace" with isFirst
        /// set to 1.
        /// </summary>
        [Theory]
        [InlineData(1, 5, 0, "05")]
        [InlineData(2, 5, 0, "05")]
        [InlineData(3, 2, 1, "MonkeyRace")]
        [InlineData(4, 2, 1, "TargetShootingMerkel")]
        [InlineData(5, 4, 0, "MonkeyRumble")]
        public void NoRoomToJoin_CreatesModeRoomAndMasterLoadsModeScene(int mode, int size, int isFirst, string scene)
        {
            // The pref is preset to the opposite of the expected value, so the assert below passes
            // only if matchmaking writes it: 0 becomes 1 for modes 3 and 4, and 1 becomes 0 for
            // the others.
            PlayerPrefs.SetInt("isFirst", 1 - isFirst);
            Launch(mode);
            Step(() => SceneManager.GetActiveScene().name == scene);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.Equal(size, PhotonNetwork.room.MaxPlayers);
            Assert.Equal(isFirst, PlayerPrefs.GetInt("isFirst"));
        }

        // The lobby by the mode and the ping; the joiner loads the level that the room's master loaded.
        [Theory]
        [InlineData(1, 0, "classic_mode_1.0_under180", "05")]
        [InlineData(2, 180, "hardcore_mode_1.0_over180", "05")]
        [InlineData(3, 200, "monkey_race_1.0", "MonkeyRace")]
        [InlineData(4, 179, "target_shooting_1.0_under180", "TargetShootingMerkel")]
        [InlineData(5, 200, "monkey_rumble_1.0_over180", "MonkeyRumble")]
        public void JoinsTheModeLobbysRoomWithOnePlayerBeforeAnyOther_AndLoadsItsLevel(int mode, int ping, string lobby, string scene)
        {
            // Worked cases: a ping of 179 gives "_under180" and a ping of 180 or 200 gives
            // "_over180", while the race lobby has no suffix at all.
            PhotonNetwork.Ping = ping;
            PhotonNetwork.HostAddRoom("elsewhere", "other_lobby", 5, 1, "05");
            PhotonNetwork.HostAddRoom("two", lobby, 5, 2, scene);
            // The lobby holds a full-enough "two" and a one-player "waiting" room, plus a room in
            // another lobby. Only "waiting" is accepted, even though "two" was added first.
            PhotonNetwork.HostAddRoom("waiting", lobby, 5, 1, scene);
            Launch(mode);
            Step(() => PhotonNetwork.room != null);
            Assert.Equal("waiting", PhotonNetwork.room.Name);
            Assert.False(PhotonNetwork.isMasterClient);
            // The level from the room's last HostAddRoom argument loads one frame after the join.
            Engine.Step();
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
        }

        // The connect fails after 10 s, the launch scene goes back to login after 20 s, and a later try connects.
        [Fact]
        public void ServerUnreachable_BackToLoginAfter20Seconds_ThenMatchmakingWorksAgain()
        {
            PhotonNetwork.ServerReachable = false;
            Launch(1);
            // Timeline: still Connecting at 9.9 s and Disconnected by 10.1 s. At 19.5 s the launch
            // scene is still active, and within the next second it switches to login.
            Engine.Run(9.9f);
            Assert.Equal(ConnectionState.Connecting, PhotonNetwork.connectionState);
            Engine.Run(0.2f);
            Assert.Equal(ConnectionState.Disconnected, PhotonNetwork.connectionState);
            Engine.Run(9.4f);
            Assert.Equal("05LaunchScene", SceneManager.GetActiveScene().name);
            Step(() => SceneManager.GetActiveScene().name == "login");
            Assert.Equal("Conexão perdida, tentando se reconectar", TipGenerator.previousText);
            PhotonNetwork.ServerReachable = true;
            // With the server reachable again, a second launch in mode 1 finds no rooms, so it
            // creates one and loads "05".
            Launch(1);
            Step(() => SceneManager.GetActiveScene().name == "05");
        }

        [Fact]
        public void EscapeQuits()
        {
            Launch(1);
            Input.Press(KeyCode.Escape);
            Engine.Step();
            Assert.True(Application.QuitCalled);
        }

        [Theory]
        [InlineData(true, 6)]
        [InlineData(false, 0)]
        public void Demo2DJumpAndRun_MasterInstantiatesSixPhysicsBoxes(bool master, int boxes)
        {
            GameObject box = Engine.Prefab("Physics Box");
            box.AddComponent<PhotonView>();
            Engine.AddResource("Physics Box", box);
            Engine.Build(() => new GameObject("Demo").AddComponent<Demo2DJumpAndRun>());
            if (master)
            {
                HostRoom();
            }
            else
            {
                // A one-player room is seeded so that JoinRandomRoom finds it and this client
                // joins as a non-master.
                PhotonNetwork.HostAddRoom("r", "", 4, 1);
                PhotonNetwork.ConnectUsingSettings("1");
                Step(() => PhotonNetwork.connectedAndReady);
                PhotonNetwork.JoinRandomRoom();
                Step(() => PhotonNetwork.room != null);
            }
            PhotonView[] views = UnityEngine.Object.FindObjectsOfType<PhotonView>();
            Assert.Equal(boxes, views.Length);
            // Every view must have no owner yet be mine.
            Assert.All(views, v => Assert.True(v.owner == null && v.isMine));
            Assert.Empty(Debug.Lines);
        }

        // Online the own player's view is mine and the trap activates by an RPC to All; offline the view has no
        // owner, is not mine, and the trap takes its offline branch (an RPC would not be sent offline).
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TrapActivatesByRpcOnlineAndDirectlyOffline(bool online)
        {
            if (online)
            {
                HostRoom();
            }
            GameObject prefab = Engine.Prefab("Player");
            prefab.tag = "Player";
            prefab.AddComponent<PhotonView>();
            prefab.AddComponent<BoxCollider>();
            prefab.AddComponent<PlayerManager>().isBot = true;
            Engine.AddResource("Player", prefab);
            GameObject player = PhotonNetwork.Instantiate("Player", Vector3.zero, Quaternion.identity, 0);
            PhotonView view = player.GetPhotonView();
            Assert.Equal(online, view.isMine);
            Assert.Equal(online, view.owner != null);
            TrapManager trap = null;
            Engine.Build(() =>
            {
                trap = new GameObject("Trap").AddComponent<TrapManager>();
                trap.gameObject.AddComponent<PhotonView>();
                trap.activatedMonitor = new GameObject("On");
                trap.disactivatedMonitor = new GameObject("Off");
            });
            // The monitor is switched off first, so the next assert proves that the trigger turned
            // it on.
            trap.activatedMonitor.SetActive(false);
            // Calls the trigger handler directly with the player's collider, without any physics
            // contact.
            trap.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
            Assert.True(trap.activatedMonitor.activeSelf);
            Assert.False(trap.disactivatedMonitor.activeSelf);
        }
    }
}
