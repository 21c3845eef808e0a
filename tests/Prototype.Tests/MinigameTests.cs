using System;
using System.Linq;
using Example;
using Lean.Localization;
using PlayFab;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using Object = UnityEngine.Object;

namespace Prototype.Tests
{
    // Issue 7: the minigames, entered from the menu through "05LaunchScene" as the room's first player: Monkey Race,
    // Target Shooting and Monkey Rumble, their scenes laid out below with blank placeholder art.
    public class MinigameTests : GameTest
    {
        static InventoryManager Inv => BackendFacade.Instance.inventoryManager;
        static DeathPanelManager Panel => Object.FindObjectOfType<DeathPanelManager>();
        static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();
        static T Own<T>() where T : PlayerManagerBase => All<T>().First(p => p.photonView.owner != null && p.photonView.isMine);
        static string Result => Panel.killerInfo.text + Panel.deathMessage.text;

        static void Enter(int mode)
        {
            NetworkManager.gameMode = mode;
            Engine.AddScene("05LaunchScene", () => new GameObject("NetworkManager").AddComponent<NetworkManager>());
            Engine.AddScene("MonkeyRace", Race);
            Engine.AddScene("TargetShootingMerkel", Range);
            Engine.AddScene("MonkeyRumble", Rumble);
            Assert.True(Scenes.Start());
            SceneManager.LoadScene("05LaunchScene");
            Assert.True(Engine.RunUntil(() => All<PlayerManagerBase>().Length > 0, 2f));
            Engine.Step();
        }

        static void Axes(float h, float v, string suffix = "")
        {
            CrossPlatformInputManager.SetAxis("Horizontal" + suffix, h);
            CrossPlatformInputManager.SetAxis("Vertical" + suffix, v);
        }

        // Job 1: Monkey Race.

        [Fact]
        public void MonkeyRace_TheBotJoinsAfter10s_TheCountdownOpensTheGate_TheFirstAcrossTheFinishWins()
        {
            Enter(3);
            var m = MinigameManager.Instance;
            var me = Own<RacerManager>();
            Assert.Same(me.cameraPosition, m.playerCamera.transform.parent);
            Assert.True(me.GetComponent<RunnerActionController>().enabled);
            Engine.Run(9.8f);
            Assert.Single(All<RacerManager>());
            Assert.True(Engine.RunUntil(() => All<RacerManager>().Length == 2, 0.3f));
            var bot = All<RacerManager>().Single(r => r.isBot);
            Assert.True(bot.GetComponent<RunnerBotActionController>().enabled && !bot.GetComponent<RunnerActionController>().enabled);
            Assert.False(PhotonNetwork.room.IsOpen);
            Engine.Run(2f);
            Assert.True(m.obstacle && !m.cancelButton.gameObject.activeSelf);
            Assert.Same(m.countdownClip, m.announcer.clip);
            Assert.StartsWith("0.", m.Countdown.text);
            Assert.True(Engine.RunUntil(() => !m.obstacle, 1.2f));
            Assert.False(m.Countdown.transform.parent.gameObject.activeSelf);
            Assert.True(m.playerCamera.GetComponent<AudioSource>().isPlaying);

            Axes(0f, 1f);
            Engine.Run(1f);
            Assert.Equal(-93.5f, me.transform.position.z, 1);
            Assert.True(me.Animator.GetBool("isRunning"));
            Axes(0f, 0f);
            Assert.True(Engine.RunUntil(() => Panel, 15f));
            Assert.Equal(-93.5f, me.transform.position.z, 1);
            Assert.Equal(3f, Mathf.Abs(bot.transform.position.x + 4.5f), 0);
            Assert.Equal("YOU LOSE...\n0\n\n+5", Result);
            Assert.Same(m.defeatClip, m.announcer.clip);
            Assert.Equal((0, 5, 0), (Inv.Coins, Inv.Experience, Inv.RaceWins));
            Assert.False(bot.GetComponent<RunnerBotActionController>().enabled || me.GetComponent<RunnerActionController>().enabled);
        }

        [Fact]
        public void Race_TheFirstAcrossIsPaidAndWins_ALaterCrossingChangesNothing()
        {
            Enter(3);
            LeanLocalization.CurrentLanguage = "Portuguese";
            Engine.RunUntil(() => All<RacerManager>().Length == 2, 10.5f);
            var me = Own<RacerManager>();
            me.transform.position = new Vector3(4.5f, 0f, -72f);
            Axes(0f, 1f);
            Assert.True(Engine.RunUntil(() => Panel, 2f));
            All<RacerManager>().Single(r => r.isBot).transform.position = me.transform.position;
            Engine.Run(0.5f);
            Assert.Equal("Você venceu!\n+50\n\n+15", Result);
            Assert.Same(MinigameManager.Instance.victoryClip, MinigameManager.Instance.announcer.clip);
            Assert.Equal((50, 15, 1), (Inv.Coins, Inv.Experience, Inv.RaceWins));
            Assert.Equal((50, 1), (PlayFabHost.LoggedIn.Currencies["CO"], PlayFabHost.LoggedIn.Statistics["raceWins"]));
        }

        [Fact]
        public void Race_APlayerJoiningStopsTheBot_ItsCopyFollowsItsSerializedRun()
        {
            Enter(3);
            var copy = Object.Instantiate(Resources.Load("Racer") as GameObject, new Vector3(-4.5f, 0f, -97.5f), Quaternion.identity).GetComponent<RacerManager>();
            copy.photonView.ownerId = PhotonNetwork.HostAddPlayer("Zé").ID;
            Engine.Run(11f);
            Assert.Equal(2, All<RacerManager>().Count(r => !r.isBot));
            Assert.True(copy.GetComponent<RemoteRunnerActionController>().enabled && !copy.GetComponent<RunnerActionController>().enabled);
            Assert.Equal("Zé", copy.playerNameUI.text);
            var stream = new PhotonStream(true);
            stream.SendNext(new Vector3(-4.5f, 0f, -95.5f));
            stream.SendNext(true);
            stream.SendNext(0f);
            stream.isWriting = false;
            copy.OnPhotonSerializeView(stream, default(PhotonMessageInfo));
            Engine.Run(0.5f);
            Assert.Equal(-96.5f, copy.transform.position.z, 1);
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void CancelWait_LeavesTheClosedRoomForTheMenu(int mode)
        {
            Enter(mode);
            Room room = PhotonNetwork.room;
            GameObject.Find("Canvas/Cancel").GetComponent<Button>().onClick.Invoke();
            Engine.Step();
            Assert.Equal("NovoMenu", SceneManager.GetActiveScene().name);
            Assert.False(room.IsOpen || PhotonNetwork.connected);
            Assert.Equal(2, StartMenuManager.lastSceneId);
        }

        [Fact]
        public void ObstacleGenerator_FourTypes_TheMastersSeedBuildsTheSameRowOnTheOtherClient()
        {
            PhotonNetwork.ConnectUsingSettings("1");
            Engine.RunUntil(() => PhotonNetwork.connectedAndReady, 1f);
            PhotonNetwork.CreateRoom(null, null, null);
            Engine.RunUntil(() => PhotonNetwork.room != null, 1f);
            PlayerPrefs.SetInt("isFirst", 1);
            ObstacleGenerator[] g = null;
            Engine.Build(() => g = new[] { 0, 1, 2, 3, 1 }.Select(Generator).ToArray());
            Engine.Step();
            Func<ObstacleGenerator, string> row = o => string.Join(" ", o.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name + t.localPosition.x));
            Assert.Equal("", row(g[0]) + row(g[4]));
            g[1].GenerateObstacles(0.9f);
            Assert.Equal("Crate0(Clone)4.75 Crate0(Clone)-4.75", row(g[1]));
            g[1].GenerateObstacles(0.3f);
            Assert.EndsWith("Crate0(Clone)1.7 Crate0(Clone)-1.7 Crate1(Clone)4.75 Crate1(Clone)-4.75", row(g[1]));
            var boxes = g.Skip(2).Take(2).Select(o => o.GetComponentsInChildren<MovingBoxBehaviour>()).ToArray();
            Assert.Equal(new[] { 1, -1 }, boxes[0].Select(b => b.direction));
            Assert.InRange(boxes[0][0].speed, 2f, 4f);
            Assert.InRange(boxes[1][0].speed, 4f, 8f);
            Assert.Equal(boxes[1][0].speed, boxes[1][1].speed);

            var stream = new PhotonStream(true);
            g[1].OnPhotonSerializeView(stream, default(PhotonMessageInfo));
            stream.isWriting = false;
            g[4].OnPhotonSerializeView(stream, default(PhotonMessageInfo));
            g[4].OnPhotonSerializeView(new PhotonStream(false), default(PhotonMessageInfo));
            Assert.Equal(2, row(g[4]).Split(' ').Length % 4);
        }

        [Fact]
        public void MovingBox_RollsToTheWallAndBack_BumpingARunnerBehindIt()
        {
            MovingBoxBehaviour box = null;
            Transform runner = null;
            Engine.Build(() =>
            {
                box = Object.Instantiate(Generator(2).movingBox, Vector3.zero, Quaternion.identity).GetComponent<MovingBoxBehaviour>();
                new GameObject("Wall") { tag = "Wall" }.AddComponent<BoxCollider>().transform.position = new Vector3(3f, 0f, 0f);
                runner = new GameObject("Runner") { tag = "Player" }.AddComponent<SphereCollider>().transform;
                runner.position = new Vector3(0f, 0f, 0.5f);
            });
            Engine.Step();
            Assert.Equal(-1.8f, runner.position.z, 3);
            Assert.True(box.bumpSoundEmitter.isPlaying && box.GetComponent<AudioSource>().isPlaying);
            Engine.Run(1f);
            Assert.Equal(2f, box.transform.position.x, 0);
            Engine.Run(1f);
            Assert.Equal(0f, box.transform.position.x, 0);
        }

        // Job 2: Target Shooting.

        [Fact]
        public void TargetShooting_AfterTheCountdownTargetsFly_ShotsTakeThem_TenKillsWin()
        {
            Enter(4);
            var m = TargetShootingManager.Instance;
            var me = Own<ShooterManager>();
            Assert.Same(me.cameraPosition, m.playerCamera.transform.parent);
            Assert.True(Engine.RunUntil(() => All<ShooterManager>().Length == 2, 10.2f));
            Assert.True(Engine.RunUntil(() => m.generators.activeSelf, 3.2f));
            Assert.Same(m.countdownClip, m.announcer.clip);
            TargetBehaviour first = null;
            Assert.True(Engine.RunUntil(() => first = Object.FindObjectOfType<TargetBehaviour>(), 1f));
            Vector3 at = first.transform.position;
            Assert.True(Engine.RunUntil(() => me.playerKills == 1, 2f));
            Assert.True(first.transform.position.x > at.x && !first.GetComponent<Collider>().enabled);
            Assert.True(first.GetComponent<Animator>().IsTriggerSet("Acertou") && first.GetComponent<AudioSource>().isPlaying);
            Engine.Run(0.6f);
            Assert.Equal(me.playerName + ":1 / 10", GameObject.Find("PName1").GetComponent<Text>().text + GameObject.Find("PKill1").GetComponent<Text>().text);
            Assert.True(Engine.RunUntil(() => !first, 4f));
            Assert.True(Engine.RunUntil(() => Panel, 15f));
            TargetShootingManager.KillMessage(me.transform);
            Engine.Run(0.6f);
            Assert.Equal((10, 0), (me.playerKills, All<ShooterManager>().Single(s => s.isBot).playerKills));
            Assert.Equal("10 / 10", GameObject.Find("PKill1").GetComponent<Text>().text);
            Assert.Equal("YOU WIN!\n+50\n\n+15", Result);
            Assert.Same(m.victoryClip, m.announcer.clip);
            Assert.Equal((50, 15, 1), (Inv.Coins, Inv.Experience, Inv.TargetGameWins));
            Assert.False(me.GetComponent<ShooterActionController>().enabled);
        }

        // Job 3: Monkey Rumble.

        [Fact]
        public void MonkeyRumble_PushersShoveEachOther_TheLastOneStandingWins()
        {
            Enter(5);
            var me = Own<PusherManager>();
            Assert.Same(me.cameraPosition, RumbleManager.Instance.playerCamera.transform.parent);
            Vector3 at = me.transform.position;
            Assert.True(Mathf.Abs(at.x) <= 5f && Mathf.Abs(at.z) <= 5f);
            PusherManager[] others = Enumerable.Range(1, 3).Select(i => Remote(at + new Vector3(0f, 0f, 3f * i))).ToArray();
            Engine.Step();
            Axes(1f, 0f);
            Engine.Run(0.5f);
            Axes(0f, 0f);
            Assert.True(me.GetComponent<Rigidbody>().velocity.x > 1f);
            Axes(0f, 1f, "Right");
            Engine.Step();
            Axes(0f, 0f, "Right");
            Assert.True(Engine.RunUntil(() => others[0].GetComponent<Rigidbody>().velocity.z > 9f, 0.5f));
            foreach (var o in others)
            {
                o.photonView.RPC("RPCPlayerDeath", PhotonTargets.All);
            }
            Engine.Step();
            Assert.Equal("YOU WIN!\n+50\n\n+15", Result);
            Assert.Same(RumbleManager.Instance.victoryClip, RumbleManager.Instance.announcer.clip);
            Assert.Equal((50, 15, 1), (Inv.Coins, Inv.Experience, Inv.RumbleWins));
            Assert.False(GameObject.Find("DualStickRig") || me.GetComponent<PusherActionController>().enabled);
        }

        [Fact]
        public void Rumble_FallingBelowMinus50Eliminates_TheLeaveButtonShowsTheDefeat()
        {
            Enter(5);
            var me = Own<PusherManager>();
            Axes(1f, 0f);
            Assert.True(Engine.RunUntil(() => GameObject.Find("Canvas/leaveButton").GetComponent<Image>().enabled, 20f));
            Assert.True(me.transform.position.y < -50f && !me.rotationPivot.gameObject.activeSelf);
            Assert.Equal(3, PusherManager.aliveCount);
            GameObject.Find("Canvas/leaveButton").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("YOU LOSE...\n0\n\n+5", Result);
            Assert.Same(RumbleManager.Instance.defeatClip, RumbleManager.Instance.announcer.clip);
            Assert.Equal((0, 5, 0), (Inv.Coins, Inv.Experience, Inv.RumbleWins));
        }

        [Fact]
        public void Platform_SinksUnderAMonkeyAndRisesWhenItLeaves()
        {
            Transform arena = null, monkey = null;
            Engine.Build(() =>
            {
                arena = new GameObject("Arena").transform;
                var p = new GameObject("Platform").AddComponent<PlatformBehaviour>();
                p.gameObject.AddComponent<BoxCollider>().isTrigger = true;
                (p.arena, p.increment) = (arena, 0.5f);
                monkey = new GameObject("Monkey").AddComponent<SphereCollider>().transform;
                monkey.position = new Vector3(5f, 0f, 0f);
            });
            Engine.Step();
            monkey.position = Vector3.zero;
            Engine.Run(0.2f);
            Assert.Equal(-0.5f, arena.position.y, 1);
            monkey.position = new Vector3(5f, 0f, 0f);
            Engine.Run(0.2f);
            Assert.Equal(0f, arena.position.y, 1);
        }

        // The scenes and prefabs.

        static T Manager<T>() where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.AddComponent<PhotonView>();
            return go.AddComponent<T>();
        }

        // The camera with the announcer as its first child (and the race music on itself).
        static Camera Cam(bool music = false)
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            Scenes.Ui<AudioSource>(cam.transform, "Announcer");
            cam.AddComponent<AudioListener>();
            if (music)
            {
                cam.AddComponent<AudioSource>();
            }
            return cam.AddComponent<Camera>();
        }

        static AudioClip Clip(string name) => new AudioClip(name, 2f);

        static Transform Canvas(out Text countdown, out Button cancel, UnityEngine.Events.UnityAction cancelWait)
        {
            Transform canvas = new GameObject("Canvas").transform;
            countdown = Scenes.Ui<Text>(Art.Child(canvas.gameObject, "CountdownPanel"), "Countdown");
            countdown.gameObject.AddComponent<LeanLocalizedTextArgs>();
            cancel = Scenes.Ui<Button>(canvas, "Cancel");
            cancel.onClick.AddListener(cancelWait);
            return canvas;
        }

        static T Monkey<T>(string name, params Type[] controllers) where T : PlayerManagerBase
        {
            GameObject p = Engine.Prefab(name);
            p.tag = "Player";
            p.layer = 8;
            p.AddComponent<PhotonView>();
            var pm = p.AddComponent<T>();
            pm.rotationPivot = Art.Child(p, "Base");
            pm.lifePivot = Art.Child(p, "LifePivot");
            pm.lifeBG = Scenes.Ui<Image>(pm.lifePivot, "LifeBG");
            pm.lifeBG.gameObject.AddComponent<LifebarAlignment>();
            pm.playerNameUI = Scenes.Ui<Text>(pm.lifePivot, "Name");
            pm.RespawnScreenPrefab = ArenaScene.Player().GetComponent<PlayerManager>().RespawnScreenPrefab;
            foreach (Type t in controllers)
            {
                ((Behaviour)p.AddComponent(t)).enabled = false;
            }
            Engine.AddResource(name, p);
            return pm;
        }

        static void Race()
        {
            var r = Monkey<RacerManager>("Racer", typeof(RunnerActionController), typeof(RemoteRunnerActionController), typeof(RunnerBotActionController));
            r.cameraPosition = Art.Child(r.gameObject, "CameraPosition");
            r.gameObject.AddComponent<CharacterController>();
            r.GetComponent<RunnerBotActionController>().hitLayer = 1 << 9;
            r.GetComponent<RemoteRunnerActionController>().smoothSpeed = 1f;
            var m = Manager<MinigameManager>();
            (m.playerPrefab, m.playerCamera) = (r.gameObject, Cam(true));
            (m.victoryClip, m.defeatClip, m.countdownClip) = (Clip("Victory"), Clip("Defeat"), Clip("Countdown"));
            Canvas(out m.Countdown, out m.cancelButton, m.CancelWait);
            m.obstacle = new GameObject("Gate");
            m.obstacle.AddComponent<BoxCollider>().transform.position = new Vector3(0f, 0f, -95f);
            Object.Instantiate(Generator(1).box[0], new Vector3(-4.5f, 0f, -85f), Quaternion.identity);
            var finish = new GameObject("FinishLine") { tag = "Finish" }.AddComponent<BoxCollider>();
            (finish.isTrigger, finish.size, finish.transform.position) = (true, new Vector3(20f, 1f, 1f), new Vector3(0f, 0f, -60f));
        }

        // A row of the track: crates (layer 9, the bot's hit layer) and the moving box that bounces between walls.
        static ObstacleGenerator Generator(int type)
        {
            var g = Manager<ObstacleGenerator>();
            g.generationType = type;
            g.box = new[] { Crate("Crate0"), Crate("Crate1") };
            g.movingBox = Crate("MovingBox");
            g.movingBox.AddComponent<AudioSource>();
            var mb = g.movingBox.AddComponent<MovingBoxBehaviour>();
            mb.bumpSoundEmitter = Scenes.Ui<AudioSource>(mb.transform, "Bump");
            mb.loopClips = new[] { Clip("Loop") };
            mb.bumpSoundClips = new[] { Clip("Bump") };
            return g;
        }

        static GameObject Crate(string name)
        {
            GameObject c = Engine.Prefab(name);
            c.layer = 9;
            c.AddComponent<BoxCollider>();
            return c;
        }

        static void Range()
        {
            var s = Monkey<ShooterManager>("Shooter", typeof(ShooterActionController));
            s.cameraPosition = Art.Child(s.gameObject, "CameraPosition");
            var w = s.gameObject.AddComponent<Weapon>();
            w.weaponPositionFire = w.weaponPositionWater = w.weaponPositionPunch = s.rotationPivot;
            (s.GetComponent<ShooterActionController>().targetLayer, s.GetComponent<ShooterActionController>().shotCooldown) = (1 << 10, 0.3f);
            GameObject t = Engine.Prefab("target");
            t.layer = 10;
            t.AddComponent<PhotonView>();
            t.AddComponent<SphereCollider>();
            t.AddComponent<AudioSource>();
            t.AddComponent<Animator>();
            t.AddComponent<TimedSelfDestroy>();
            t.AddComponent<TargetBehaviour>().speed = 1f;
            Engine.AddResource("target", t);

            var m = Manager<TargetShootingManager>();
            (m.playerPrefab, m.playerCamera) = (s.gameObject, Cam());
            (m.victoryClip, m.defeatClip, m.countdownClip) = (Clip("Victory"), Clip("Defeat"), Clip("Countdown"));
            Transform canvas = Canvas(out m.Countdown, out m.cancelButton, m.CancelWait);
            for (int i = 1; i < 6; i++)
            {
                Scenes.Ui<Text>(canvas, "PName" + i);
                Scenes.Ui<Text>(canvas, "PKill" + i);
            }
            m.generators = new GameObject("Generators");
            Scenes.Ui<TargetGenerator>(m.generators.transform, "Generator").transform.position = new Vector3(-5f, 0f, -4f);
            m.generators.SetActive(false);
            Pool();
        }

        static void Pool()
        {
            var pool = new GameObject("ProjectilePool").AddComponent<ProjectilePool>();
            GameObject p = Engine.Prefab("Punch");
            p.AddComponent<SphereCollider>().isTrigger = true;
            pool.waterProjectile = pool.punchProjectile = pool.fireProjectile = p.AddComponent<Projectile>();
        }

        // The rumble arena: a round floor (a ball under the spawn area), the leave button and the stick rig.
        static void Rumble()
        {
            var p = Monkey<PusherManager>("Pusher", typeof(RemoteActionController));
            p.cameraPosition = Art.Child(p.gameObject, "CameraPosition");
            p.gameObject.AddComponent<SphereCollider>();
            p.gameObject.AddComponent<Rigidbody>();
            p.gameObject.AddComponent<Weapon>().weaponPositionFire = p.rotationPivot;
            p.gameObject.AddComponent<PusherActionController>();
            var m = new GameObject("RumbleManager").AddComponent<RumbleManager>();
            (m.playerPrefab, m.playerCamera) = (p.gameObject, Cam());
            (m.victoryClip, m.defeatClip) = (Clip("Victory"), Clip("Defeat"));
            GameObject canvas = new GameObject("Canvas");
            var leave = Scenes.Ui<Button>(canvas.transform, "leaveButton");
            leave.gameObject.AddComponent<Image>().enabled = false;
            Scenes.Ui<Text>(leave.transform, "Text").enabled = false;
            Art.Child(canvas, "DualStickRig");
            var floor = new GameObject("Floor").AddComponent<SphereCollider>();
            (floor.radius, floor.transform.position) = (22f, new Vector3(0f, -20f, 0f));
            Pool();
        }

        // Another player's monkey on this client, as its owner's RPCs assemble it.
        static PusherManager Remote(Vector3 at)
        {
            var pm = Object.Instantiate(Resources.Load("Pusher") as GameObject, at, Quaternion.identity).GetComponent<PusherManager>();
            pm.photonView.ownerId = PhotonNetwork.HostAddPlayer("P" + at.z).ID;
            pm.photonView.RPC("RPCAssembleMonkey", PhotonTargets.All, new int[8]);
            return pm;
        }
    }
}
