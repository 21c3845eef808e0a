/*
 * Plays the three minigames on Engine. Enter registers a builder for each minigame scene, loads
 * "05LaunchScene" and waits for a room, after which the loaded minigame scene spawns the player's
 * own monkey. The tests then steer through CrossPlatformInputManager axes, add other players
 * through PhotonNetwork's Host helpers and run engine time. Afterwards they check the gate or
 * targets, announcer clips, the result panel text, and the inventory and PlayFab counts. Other
 * tests build single pieces (obstacle generators, a moving box, a sinking platform) with
 * Engine.Build and check them alone. The static builders at the end lay out every scene and prefab
 * from shared helpers such as Monkey, Crate, Clip and Cam.
 */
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
    // The minigames, entered from the menu through "05LaunchScene" as the room's first player: Monkey Race,
    // Target Shooting and Monkey Rumble; their scenes and prefabs are laid out at the end, with blank placeholder art.
    public class MinigameTests : GameTest
    {
        static InventoryManager Inv => BackendFacade.Instance.inventoryManager;
        /// <summary>
        /// Null until a DeathPanelManager exists. Unity's bool conversion lets RunUntil(() =&gt;
        /// Panel) wait for the result panel.
        /// </summary>
        static DeathPanelManager Panel => Object.FindObjectOfType<DeathPanelManager>();
        /// <summary>
        /// Killer info and death message joined together. In the asserts, "YOU LOSE...\n0\n\n+5"
        /// goes with 0 coins and 5 experience in Inv, and "+50\n\n+15" goes with 50 coins and 15
        /// experience.
        /// </summary>
        static string Result => Panel.killerInfo.text + Panel.deathMessage.text;
        static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();
        /// <summary>
        /// Requires an owner as well as isMine, because the Demo2DJumpAndRun test shows views that
        /// are mine with no owner.
        /// </summary>
        static T Own<T>() where T : PlayerManagerBase => All<T>().First(p => p.photonView.owner != null && p.photonView.isMine);
        /// <summary>
        /// Single throws unless exactly one racer is a bot.
        /// </summary>
        static RacerManager Bot => All<RacerManager>().Single(r => r.isBot);

        /// <summary>
        /// All three minigame scenes are registered whatever the mode, because the launch scene
        /// picks which one to load.
        /// </summary>
        static void Enter(int mode)
        {
            NetworkManager.gameMode = mode;
            Engine.AddScene("05LaunchScene", () => new GameObject("NetworkManager").AddComponent<NetworkManager>());
            Engine.AddScene("MonkeyRace", Race);
            Engine.AddScene("TargetShootingMerkel", Range);
            Engine.AddScene("MonkeyRumble", Rumble);
            Assert.True(Scenes.Start());
            SceneManager.LoadScene("05LaunchScene");
            Assert.True(Engine.RunUntil(() => PhotonNetwork.room != null, 2f));
            // A few frames after the join let the minigame scene spawn the player's monkey before
            // the test looks it up.
            Engine.Run(0.04f);
        }

        /// <summary>
        /// With suffix "Right" the axes are "HorizontalRight" and "VerticalRight", which the Rumble
        /// test uses as the second stick.
        /// </summary>
        static void Axes(float h, float v, string suffix = "")
        {
            CrossPlatformInputManager.SetAxis("Horizontal" + suffix, h);
            CrossPlatformInputManager.SetAxis("Vertical" + suffix, v);
        }

        // Monkey Race. The player stops after a run; the bot, round the crate in its lane, crosses first.
        [Fact]
        public void Race_BotAfter10s_CountdownOpensTheGate_FirstAcrossWins()
        {
            Enter(3);
            var m = MinigameManager.Instance;
            var me = Own<RacerManager>();
            Assert.Same(me.cameraPosition, m.playerCamera.transform.parent);
            // The bot is due after 10 s: at 9.8 s there is still a single racer, and by 10.1 s
            // there are two.
            Engine.Run(9.8f);
            Assert.Single(All<RacerManager>());
            Assert.True(Engine.RunUntil(() => All<RacerManager>().Length == 2, 0.3f));
            Engine.Step();
            // A full room of player plus bot is closed to further joins.
            Assert.False(PhotonNetwork.room.IsOpen);
            Engine.Run(2.1f);
            Assert.True(m.obstacle && !m.cancelButton.gameObject.activeSelf);
            Assert.Same(m.countdownClip, m.announcer.clip);
            Assert.StartsWith("0.9", m.Countdown.text);
            // The gate object is cleared when the countdown ends, within 1.2 s of the "0.9…"
            // reading.
            Assert.True(Engine.RunUntil(() => !m.obstacle, 1.2f));
            Assert.True(!m.Countdown.transform.parent.gameObject.activeSelf && m.playerCamera.GetComponent<AudioSource>().isPlaying);
            Axes(0f, 1f);
            Engine.Run(1f);
            // Precision 1 compares to one decimal place, so the racer stands about 3.4 in z beyond
            // the gate at -95.
            Assert.Equal(-93.5f, me.transform.position.z, 1);
            Axes(0f, 0f);
            Assert.True(Engine.RunUntil(() => Panel, 15f));
            // Precision 0, so the bot ends about 3 to the side of x = -4.5, the lane of the crate
            // at z -85 that it went round.
            Assert.Equal(3f, Mathf.Abs(Bot.transform.position.x + 4.5f), 0);
            Assert.Equal("YOU LOSE...\n0\n\n+5", Result);
            Assert.Same(m.defeatClip, m.announcer.clip);
            Assert.Equal((0, 5, 0), (Inv.Coins, Inv.Experience, Inv.RaceWins));
            Assert.False(Bot.GetComponent<RunnerBotActionController>().enabled || me.GetComponent<RunnerActionController>().enabled);
        }

        [Fact]
        public void Race_FirstAcrossIsPaid_ALaterCrossingChangesNothing()
        {
            Enter(3);
            LeanLocalization.CurrentLanguage = "Portuguese";
            // The return value is not checked. The call only waits up to 10.5 s for the bot to
            // appear.
            Engine.RunUntil(() => All<RacerManager>().Length == 2, 10.5f);
            var me = Own<RacerManager>();
            // Placed 12 units before the finish line at z -60, so running forward crosses it
            // within the 2 s allowed.
            me.transform.position = new Vector3(4.5f, 0f, -72f);
            Axes(0f, 1f);
            Assert.True(Engine.RunUntil(() => Panel, 2f));
            // The bot is moved onto the finished player's spot, so it crosses too. Its crossing
            // must leave the win, the pay and the PlayFab values below unchanged.
            Bot.transform.position = me.transform.position;
            Engine.Run(0.5f);
            // The Portuguese language set above makes the win text localized, while the loss text
            // in the other tests stays in English.
            Assert.Equal("Você venceu!\n+50\n\n+15", Result);
            Assert.Same(MinigameManager.Instance.victoryClip, MinigameManager.Instance.announcer.clip);
            Assert.Equal((50, 15, 1), (Inv.Coins, Inv.Experience, Inv.RaceWins));
            Assert.Equal((50, 1), (PlayFabHost.LoggedIn.Currencies["CO"], PlayFabHost.LoggedIn.Statistics["raceWins"]));
        }

        // Another player's finish reaches the server just before the own one: it wins on this client too.
        [Fact]
        public void Race_TwoCrossingAtOnce_TheFinishTheServerPassesFirstWins()
        {
            Enter(3);
            // Ana is added as a player and her racer is spawned in the left lane at z -97.5.
            var ana = PhotonNetwork.HostInstantiate(PhotonNetwork.HostAddPlayer("Ana"), "Racer", new Vector3(-4.5f, 0f, -97.5f), Quaternion.identity);
            Engine.Run(4f);
            // Engine.Later defers the RPC. Because it is sent via the server, it arrives before
            // the own crossing at the finish line (z -60) that follows.
            Engine.Later(() => ana.GetPhotonView().RPC("RPCFinishRace", PhotonTargets.AllBufferedViaServer));
            Own<RacerManager>().transform.position = new Vector3(4.5f, 0f, -60f);
            Engine.Run(0.5f);
            Assert.Equal(("YOU LOSE...\n0\n\n+5", 0), (Result, Inv.RaceWins));
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void CancelWait_ClosesTheRoomForTheMenu(int mode)
        {
            Enter(mode);
            Room room = PhotonNetwork.room;
            // Canvas/Cancel is the button that the Canvas builder wires to the manager's
            // CancelWait.
            GameObject.Find("Canvas/Cancel").GetComponent<Button>().onClick.Invoke();
            Engine.Step();
            Assert.Equal("NovoMenu", SceneManager.GetActiveScene().name);
            Assert.False(room.IsOpen || PhotonNetwork.connected);
            Assert.Equal(2, StartMenuManager.lastSceneId);
        }

        // A second player joins before the bot: the first player's game starts, with no bot.
        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void ASecondPlayerJoining_StartsTheFirstPlayersGameWithoutTheBot(int mode)
        {
            Enter(mode);
            Engine.Run(1f);
            // HostAddPlayer only adds Ana to the room and spawns no monkey for her, so the counts
            // below stay at the own player alone.
            PhotonNetwork.HostAddPlayer("Ana");
            Engine.Run(3.2f);
            Assert.True(mode == 3 ? !MinigameManager.Instance.obstacle : TargetShootingManager.Instance.generators.activeSelf);
            // This runs well past the 10 s bot time, and no bot joins once a second player is in.
            Engine.Run(10f);
            Assert.Equal(1, mode == 3 ? All<RacerManager>().Length : All<ShooterManager>().Length);
        }

        // Types 0-3: none, crates, moving boxes, faster ones. A row: "crate model:x*100" per obstacle.
        [Fact]
        public void ObstacleGenerator_FourTypes_TheMastersSeedRebuildsTheRowElsewhere()
        {
            Enter(3);
            ObstacleGenerator[] g = null;
            ObstacleGenerator copy = null;
            // Generators of types 0 to 3, built while this client is first.
            Engine.Build(() => g = new[] { 0, 1, 2, 3 }.Select(Generator).ToArray());
            Engine.Step();
            // Row text for each child except the generator itself: character 5 of the name, then
            // local x times 100. For example, "2:170" is a "Crate2…" at x 1.7.
            Func<ObstacleGenerator, string> row = o => string.Join(" ", o.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name[5] + ":" + Math.Round(t.localPosition.x * 100)));
            var stream = new PhotonStream(true);
            // The crate generator writes its seed into the stream, which is then turned around for
            // reading.
            g[1].OnPhotonSerializeView(stream, default(PhotonMessageInfo));
            stream.isWriting = false;
            // A non-first client's generator builds nothing until a seed arrives, so type 0 and
            // the copy are both empty.
            PlayerPrefs.SetInt("isFirst", 0);
            Engine.Build(() => copy = Generator(1));
            Engine.Step();
            Assert.Equal("", row(g[0]) + row(copy));
            copy.OnPhotonSerializeView(stream, default(PhotonMessageInfo));
            // A second read from an empty stream must leave the rebuilt row as it is.
            copy.OnPhotonSerializeView(new PhotonStream(false), default(PhotonMessageInfo));
            Assert.Equal(row(g[1]), row(copy));
            copy.GenerateObstacles(0.2f);
            // Extending the row by 0.2 appends a mirrored pair of Crate2 at ±1.7 and a pair of
            // Crate0 at ±7.8.
            Assert.EndsWith(" 2:170 2:-170 0:780 0:-780", row(copy));
            var boxes = g.Skip(2).Select(o => o.GetComponentsInChildren<MovingBoxBehaviour>()).ToArray();
            // Each moving-box generator makes a pair heading in opposite directions. The faster
            // type's pair shares one speed.
            Assert.Equal(new[] { 1, -1 }, boxes[0].Select(b => b.direction));
            Assert.InRange(boxes[0][0].speed, 2f, 4f);
            Assert.InRange(boxes[1][0].speed, 4f, 8f);
            Assert.Equal(boxes[1][0].speed, boxes[1][1].speed);
        }

        [Fact]
        public void MovingBox_BouncesOffTheWall_BumpsARunnerBack()
        {
            MovingBoxBehaviour box = null;
            Transform runner = null;
            Engine.Build(() =>
            {
                // Built without Enter, so the box, the wall at x 3 and the runner all land in the
                // current scene.
                box = Object.Instantiate(Generator(2).movingBox).GetComponent<MovingBoxBehaviour>();
                new GameObject("Wall") { tag = "Wall" }.AddComponent<BoxCollider>().transform.position = new Vector3(3f, 0f, 0f);
                runner = new GameObject("Runner") { tag = "Player" }.AddComponent<SphereCollider>().transform;
                runner.position = new Vector3(0f, 0f, 0.5f);
            });
            Engine.Step();
            // The runner starts overlapping the box at z 0.5 and is knocked back to z -1.8 in one
            // frame.
            Assert.Equal(-1.8f, runner.position.z, 3);
            Assert.True(box.bumpSoundEmitter.isPlaying && box.GetComponent<AudioSource>().isPlaying);
            // GameTest seeds Random with 7, which fixes the box's random speed so these positions
            // repeat. The box is near x 2 after 1 s, and back near 0 after it bounces off the wall
            // at 3.
            Engine.Run(1f);
            Assert.Equal(2f, box.transform.position.x, 0);
            Engine.Run(1f);
            Assert.Equal(0f, box.transform.position.x, 0);
        }

        // Target Shooting. The targets fly past the player only, out of the bot's reach.
        [Fact]
        public void Shooting_CountdownStartsTheTargets_ShotsTakeThem_TenKillsWin()
        {
            Enter(4);
            var m = TargetShootingManager.Instance;
            var me = Own<ShooterManager>();
            Assert.Same(me.cameraPosition, m.playerCamera.transform.parent);
            Assert.True(Engine.RunUntil(() => All<ShooterManager>().Length == 2, 10.2f));
            // The generators stay inactive until the countdown ends, within 3.2 s of the bot
            // joining.
            Assert.True(Engine.RunUntil(() => m.generators.activeSelf, 3.2f));
            TargetBehaviour first = null;
            Assert.True(Engine.RunUntil(() => first = Object.FindObjectOfType<TargetBehaviour>(), 1f));
            float x = first.transform.position.x;
            // The first kill comes within 2 s without any input being set.
            Assert.True(Engine.RunUntil(() => me.playerKills == 1, 2f));
            // A hit target keeps moving in x with its collider off and its hit sound playing.
            Assert.True(first.transform.position.x > x && !first.GetComponent<Collider>().enabled && first.GetComponent<AudioSource>().isPlaying);
            Assert.True(first.GetComponent<Animator>().IsTriggerSet("Acertou"));
            Assert.True(Engine.RunUntil(() => !first, 4f));
            Assert.True(Engine.RunUntil(() => Panel, 15f));
            // This kill message is followed by 0.6 s so the score texts can update.
            TargetShootingManager.KillMessage(me.transform);
            Engine.Run(0.6f);
            // Joins the first two name and kill texts: the player with 10 of 10, then the bot
            // "Curious George" with 0.
            Assert.Equal(me.playerName + ":10 / 10Curious George:0 / 10", string.Concat(new[] { "PName1", "PKill1", "PName2", "PKill2" }.Select(n => GameObject.Find(n).GetComponent<Text>().text)));
            Assert.Equal("YOU WIN!\n+50\n\n+15", Result);
            Assert.Same(m.victoryClip, m.announcer.clip);
            Assert.Equal((50, 15, 1), (Inv.Coins, Inv.Experience, Inv.TargetGameWins));
            Assert.False(me.GetComponent<ShooterActionController>().enabled);
        }

        // Monkey Rumble, with three other players' monkeys in a row in front of the player's.
        [Fact]
        public void Rumble_AShotShovesAnother_TheLastStandingWins()
        {
            Enter(5);
            var me = Own<PusherManager>();
            Assert.Same(me.cameraPosition, RumbleManager.Instance.playerCamera.transform.parent);
            // Three remote monkeys stand in a row 3, 6 and 9 units ahead of the player in z.
            PusherManager[] others = Enumerable.Range(1, 3).Select(i => Remote(me.transform.position + new Vector3(0f, 0f, 3f * i))).ToArray();
            Engine.Step();
            // The right stick is pushed forward for one frame, which fires, and is then released.
            Axes(0f, 1f, "Right");
            Engine.Step();
            Axes(0f, 0f, "Right");
            // The shot shoves the nearest monkey forward faster than 9 within half a second.
            Assert.True(Engine.RunUntil(() => others[0].GetComponent<Rigidbody>().velocity.z > 9f, 0.5f));
            Axes(1f, 0f);
            Engine.Run(0.5f);
            Axes(0f, 0f);
            Assert.True(me.GetComponent<Rigidbody>().velocity.x > 1f);
            // Killing all three others leaves the player as the last one standing.
            Array.ForEach(others, o => o.photonView.RPC("RPCPlayerDeath", PhotonTargets.All));
            Engine.Run(0.1f);
            Assert.Equal("YOU WIN!\n+50\n\n+15", Result);
            Assert.Same(RumbleManager.Instance.victoryClip, RumbleManager.Instance.announcer.clip);
            Assert.Equal((50, 15, 1), (Inv.Coins, Inv.Experience, Inv.RumbleWins));
            Assert.False(GameObject.Find("DualStickRig") || me.GetComponent<PusherActionController>().enabled);
        }

        [Fact]
        public void Rumble_FallBelowMinus50Eliminates_LeaveShowsTheDefeat()
        {
            Enter(5);
            var me = Own<PusherManager>();
            // The monkey is driven sideways until it leaves the floor ball and falls.
            Axes(1f, 0f);
            Assert.True(Engine.RunUntil(() => GameObject.Find("Canvas/leaveButton").GetComponent<Image>().enabled, 20f));
            // The leave button shows only after the fall below -50, when the monkey's base is
            // hidden.
            Assert.True(me.transform.position.y < -50f && !me.rotationPivot.gameObject.activeSelf);
            Assert.Equal(3, PusherManager.aliveCount);
            // The click acts at once: the result is read without a further step.
            GameObject.Find("Canvas/leaveButton").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("YOU LOSE...\n0\n\n+5", Result);
            Assert.Same(RumbleManager.Instance.defeatClip, RumbleManager.Instance.announcer.clip);
            Assert.Equal((0, 5, 0), (Inv.Coins, Inv.Experience, Inv.RumbleWins));
        }

        [Fact]
        public void Platform_SinksUnderAMonkey_RisesWhenItLeaves()
        {
            Transform arena = null, monkey = null;
            Engine.Build(() =>
            {
                arena = new GameObject("Arena").transform;
                // A trigger platform that lowers the arena by its increment of 0.5.
                var p = Scenes.Ui<BoxCollider>(null, "Platform");
                p.isTrigger = true;
                var pb = p.gameObject.AddComponent<PlatformBehaviour>();
                (pb.arena, pb.increment) = (arena, 0.5f);
                monkey = Scenes.Ui<SphereCollider>(null, "Monkey").transform;
                monkey.position = new Vector3(5f, 0f, 0f);
            });
            Engine.Step();
            // The monkey starts off the platform at x 5, then moves onto it for 0.2 s.
            monkey.position = Vector3.zero;
            Engine.Run(0.2f);
            Assert.Equal(-0.5f, arena.position.y, 1);
            monkey.position = new Vector3(5f, 0f, 0f);
            Engine.Run(0.2f);
            Assert.Equal(0f, arena.position.y, 1);
        }

        // The scenes and prefabs. Players are on layer 8, crates on 9 (the bot's hit layer), targets on 10.

        static T Manager<T>() where T : Component => Scenes.Ui<PhotonView>(null, typeof(T).Name).gameObject.AddComponent<T>();

        /// <summary>
        /// Blank 2-second clips, so the tests compare clips by identity only.
        /// </summary>
        static AudioClip Clip(string name) => new AudioClip(name, 2f);

        // The camera with the announcer as its first child (and, for the race, the music on itself).
        static Camera Cam(bool music = false)
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            // The announcer is the camera's first child.
            Scenes.Ui<AudioSource>(cam.transform, "Announcer");
            cam.AddComponent<AudioListener>();
            if (music)
            {
                // The race camera also plays music, which the race test expects to be playing once
                // the gate opens.
                cam.AddComponent<AudioSource>().clip = Clip("Music");
            }
            return cam.AddComponent<Camera>();
        }

        static Transform Canvas(out Text countdown, out Button cancel, UnityEngine.Events.UnityAction cancelWait)
        {
            Transform canvas = new GameObject("Canvas").transform;
            // The countdown text sits under CountdownPanel, and the race test checks that parent
            // panel to see the countdown hidden.
            countdown = Scenes.Ui<Text>(Art.Child(canvas.gameObject, "CountdownPanel"), "Countdown");
            countdown.gameObject.AddComponent<LeanLocalizedTextArgs>();
            cancel = Scenes.Ui<Button>(canvas, "Cancel");
            cancel.onClick.AddListener(cancelWait);
            return canvas;
        }

        // A monkey prefab, also in Resources for PhotonNetwork.Instantiate; its controllers off (its manager enables one).
        static T Monkey<T>(string name, params Type[] controllers) where T : PlayerManagerBase
        {
            // Monkeys go on layer 8 with the Player tag.
            GameObject p = Engine.Prefab(name);
            (p.tag, p.layer) = ("Player", 8);
            p.AddComponent<PhotonView>();
            var pm = p.AddComponent<T>();
            pm.rotationPivot = Art.Child(p, "Base");
            pm.lifePivot = Art.Child(p, "LifePivot");
            pm.lifeBG = Scenes.Ui<RectTransform>(pm.lifePivot, "LifeBG").gameObject.AddComponent<Image>();
            pm.lifeBG.gameObject.AddComponent<LifebarAlignment>();
            pm.playerNameUI = Scenes.Ui<Text>(pm.lifePivot, "Name");
            // The respawn screen is borrowed from the arena scene's player prefab.
            pm.RespawnScreenPrefab = ArenaScene.Player().GetComponent<PlayerManager>().RespawnScreenPrefab;
            // Each controller is added disabled, so none runs until the manager enables one.
            Array.ForEach(controllers, t => ((Behaviour)p.AddComponent(t)).enabled = false);
            Engine.AddResource(name, p);
            return pm;
        }

        static void Race()
        {
            // One prefab carries the local, remote and bot controllers.
            var r = Monkey<RacerManager>("Racer", typeof(RunnerActionController), typeof(RemoteRunnerActionController), typeof(RunnerBotActionController));
            r.cameraPosition = Art.Child(r.gameObject, "CameraPosition");
            r.gameObject.AddComponent<CharacterController>();
            // Mask 1 << 9 selects layer 9, the crates' layer, so the bot detects crates.
            r.GetComponent<RunnerBotActionController>().hitLayer = 1 << 9;
            var m = Manager<MinigameManager>();
            (m.playerPrefab, m.playerCamera) = (r.gameObject, Cam(true));
            (m.victoryClip, m.defeatClip, m.countdownClip) = (Clip("Victory"), Clip("Defeat"), Clip("Countdown"));
            Canvas(out m.Countdown, out m.cancelButton, m.CancelWait);
            // The gate stands at z -95 and the crate sits in the left lane at z -85. The finish
            // trigger below is 20 wide at z -60.
            m.obstacle = Scenes.Ui<BoxCollider>(null, "Gate").gameObject;
            m.obstacle.transform.position = new Vector3(0f, 0f, -95f);
            Object.Instantiate(Crate("Crate"), new Vector3(-4.5f, 0f, -85f), Quaternion.identity);
            var finish = new GameObject("FinishLine") { tag = "Finish" }.AddComponent<BoxCollider>();
            (finish.isTrigger, finish.size, finish.transform.position) = (true, new Vector3(20f, 1f, 1f), new Vector3(0f, 0f, -60f));
        }

        static ObstacleGenerator Generator(int type)
        {
            // Manager<T> builds an object with a PhotonView, named after the type, and adds T to
            // it.
            var g = Manager<ObstacleGenerator>();
            g.generationType = type;
            // Three crate prefabs named Crate0 to Crate2, whose digit is what the row text in the
            // generator test reads.
            g.box = new[] { 0, 1, 2 }.Select(i => Crate("Crate" + i)).ToArray();
            g.movingBox = Crate("MovingBox");
            g.movingBox.AddComponent<AudioSource>();
            var mb = g.movingBox.AddComponent<MovingBoxBehaviour>();
            mb.bumpSoundEmitter = Scenes.Ui<AudioSource>(mb.transform, "Bump");
            (mb.loopClips, mb.bumpSoundClips) = (new[] { Clip("Loop") }, new[] { Clip("Bump") });
            return g;
        }

        static GameObject Crate(string name)
        {
            GameObject c = Engine.Prefab(name);
            // Layer 9 is the bot's hit layer.
            c.layer = 9;
            c.AddComponent<BoxCollider>();
            return c;
        }

        static void Range()
        {
            var s = Monkey<ShooterManager>("Shooter", typeof(ShooterActionController));
            s.cameraPosition = Art.Child(s.gameObject, "CameraPosition");
            s.gameObject.AddComponent<Weapon>();
            var shooting = s.GetComponent<ShooterActionController>();
            (shooting.targetLayer, shooting.shotCooldown) = (1 << 10, 0.3f);
            GameObject t = Engine.Prefab("target");
            t.layer = 10;
            // TimedSelfDestroy is what removes a target some seconds after it is hit.
            Array.ForEach(new[] { typeof(PhotonView), typeof(SphereCollider), typeof(Animator), typeof(TimedSelfDestroy) }, c => t.AddComponent(c));
            t.AddComponent<AudioSource>().clip = Clip("Hit");
            t.AddComponent<TargetBehaviour>().speed = 1f;
            // Registered as "target" so targets can be instantiated by name.
            Engine.AddResource("target", t);

            var m = Manager<TargetShootingManager>();
            (m.playerPrefab, m.playerCamera) = (s.gameObject, Cam());
            (m.victoryClip, m.defeatClip, m.countdownClip) = (Clip("Victory"), Clip("Defeat"), Clip("Countdown"));
            Transform canvas = Canvas(out m.Countdown, out m.cancelButton, m.CancelWait);
            // Five name and kill text pairs, PName1 to PName5, for the score board.
            for (int i = 1; i < 6; i++)
            {
                Scenes.Ui<Text>(canvas, "PName" + i);
                Scenes.Ui<Text>(canvas, "PKill" + i);
            }
            m.generators = new GameObject("Generators");
            // The one generator at (-5, 0, -4) sits under Generators, which stays inactive until
            // the countdown ends.
            Scenes.Ui<TargetGenerator>(m.generators.transform, "Generator").transform.position = new Vector3(-5f, 0f, -4f);
            m.generators.SetActive(false);
            Pool();
        }

        static void Pool()
        {
            var pool = new GameObject("ProjectilePool").AddComponent<ProjectilePool>();
            GameObject p = Engine.Prefab("Punch");
            p.AddComponent<SphereCollider>().isTrigger = true;
            // One punch projectile serves as water, punch and fire alike.
            pool.waterProjectile = pool.punchProjectile = pool.fireProjectile = p.AddComponent<Projectile>();
        }

        // The arena's floor is a ball under the spawn area; the canvas has the leave button and the stick rig.
        static void Rumble()
        {
            var p = Monkey<PusherManager>("Pusher", typeof(RemoteActionController), typeof(PusherActionController));
            p.cameraPosition = Art.Child(p.gameObject, "CameraPosition");
            p.gameObject.AddComponent<SphereCollider>();
            p.gameObject.AddComponent<Rigidbody>();
            var w = p.gameObject.AddComponent<Weapon>();
            // Every weapon fires from the one Arrow point under the rotating base.
            w.weaponPositionFire = w.weaponPositionWater = w.weaponPositionPunch = Art.Child(p.rotationPivot.gameObject, "Arrow");
            var m = new GameObject("RumbleManager").AddComponent<RumbleManager>();
            (m.playerPrefab, m.playerCamera, m.victoryClip, m.defeatClip) = (p.gameObject, Cam(), Clip("Victory"), Clip("Defeat"));
            var leave = Scenes.Ui<Button>(new GameObject("Canvas").transform, "leaveButton");
            // The leave button's image and text start hidden. The fall test waits for the image to
            // be enabled.
            leave.gameObject.AddComponent<Image>().enabled = false;
            Scenes.Ui<Text>(leave.transform, "Text").enabled = false;
            Art.Child(leave.transform.parent.gameObject, "DualStickRig");
            var floor = Scenes.Ui<SphereCollider>(null, "Floor");
            (floor.radius, floor.transform.position) = (22f, new Vector3(0f, -20f, 0f));
            Pool();
        }

        // Another player's monkey on this client, assembled by its owner's RPC.
        static PusherManager Remote(Vector3 at)
        {
            // The name is "P" plus z, so each remote monkey's player has its own name.
            var pm = PhotonNetwork.HostInstantiate(PhotonNetwork.HostAddPlayer("P" + at.z), "Pusher", at, Quaternion.identity).GetComponent<PusherManager>();
            // Eight zero values are passed to RPCAssembleMonkey.
            pm.photonView.RPC("RPCAssembleMonkey", PhotonTargets.All, new int[8]);
            return pm;
        }
    }
}
