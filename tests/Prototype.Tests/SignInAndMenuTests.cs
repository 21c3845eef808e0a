/*
 * Drives start-up, sign-in, player data and the menu through real scene loads. Each test resets
 * shared statics in the constructor, seeds PlayFabHost accounts, PlayerPrefs, Facebook host fields
 * or reachability flags, then starts with Open or LoginScene and advances the engine. Replies to
 * requests show up only after engine steps, so assertions sit between Step or Run calls. Toggling
 * Reachable or Answering between those steps decides which pending request fails or stays
 * unanswered. The UI helpers find objects by name with GameObject.Find, which sees only active
 * objects, so Shown works as a visibility check and Click or Text throw on a hidden object.
 */
using System.Linq;
using Example;
using Facebook.Unity;
using Lean.Localization;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Slot = Prototype.InventoryManager.SlotId;

namespace Prototype.Tests
{
    // Sign-in (BackendFacade, LoginManager), player data (InventoryManager) and the menu (StartMenuManager),
    // from the login scene of example/Scenes.cs.
    public class SignInAndMenuTests : GameTest
    {
        /// <summary>
        /// Static fields outlive a test, so each test starts with no tutorial or in-game flag, last
        /// scene 0, no previous tip and game mode 1.
        /// </summary>
        public SignInAndMenuTests()
        {
            Scenes.Register();
            PlayerManager.onTutorial = PlayerManager.inGame = false;
            StartMenuManager.lastSceneId = 0;
            TipGenerator.previousText = null;
            NetworkManager.gameMode = 1;
        }

        static InventoryManager Inv => BackendFacade.Instance.inventoryManager;
        static StartMenuManager Menu => Scenes.MenuManager;
        static GameObject Player => Menu.player;
        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Found even while inactive, because the tip is read whether or not the fading effect is
        /// currently showing.
        /// </summary>
        static string Tip => Menu.fadingEffect.GetComponentInChildren<TipGenerator>(true).tipText.text;
        static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
        static bool Shown(string name) => GameObject.Find(name) != null;
        static void Click(string name) => GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
        /// <summary>
        /// Controls are given to or taken from the player by enabling this component, as portals
        /// and the Facebook button do.
        /// </summary>
        static bool Controls => Player.GetComponent<LocalActionController>().enabled;

        static void Open(bool tutorial = false)
        {
            // Leaving doneTutorial unset is what starts a new player's tutorial in the menu.
            if (!tutorial)
            {
                PlayerPrefs.SetInt("doneTutorial", 1);
            }
            Assert.True(Scenes.Start());
        }

        // An account that this install signed in to before.
        static PlayFabHost.Account Returning()
        {
            // The stored install id matches the account's custom id, so start-up signs in to this
            // account instead of creating another.
            PlayerPrefs.SetString("_install_id_", "dev-1");
            return PlayFabHost.CreateAccount("dev-1");
        }

        // The login scene with its first automatic sign-in left unanswered, so that its buttons can be used.
        static void LoginScene()
        {
            // The first automatic sign-in gets no reply and stays pending, so the scene stays put.
            // Answering is turned back on so that sign-ins started from buttons do get replies.
            PlayFabHost.Answering = false;
            SceneManager.LoadScene("login");
            Engine.Run(0.04f);
            PlayFabHost.Answering = true;
        }

        static void Walk(string portal, float dx = 0.5f)
        {
            // Places the player just beside the portal and steps once so its trigger reacts; the
            // shop door is entered with no offset.
            Player.transform.position = GameObject.Find(portal).transform.position + new Vector3(dx, 0f, 0f);
            Engine.Step();
        }

        // Start-up and sign-in.

        [Fact]
        public void StartSignsInAnonymouslyWithANewInstallIdAndOpensTheMenu()
        {
            // The system language chooses the localization, which is why the tip below is in
            // Portuguese.
            Application.systemLanguage = SystemLanguage.Portuguese;
            Open();
            Assert.Equal("Portuguese", LeanLocalization.CurrentLanguage);
            // No install id was stored before, so start-up generated one and signed in with it as
            // the custom id.
            Assert.Equal(PlayerPrefs.GetString("_install_id_"), PlayFabHost.LoggedIn.CustomId);
            Assert.Contains("token=" + PlayFabHost.LoggedIn.PhotonToken, PhotonNetwork.AuthValues.AuthGetParameters);
            Assert.Equal("NovoMenu", Scene);
            Assert.Equal("Conecte com o seu Facebook para receber moedas", Tip);
        }

        [Fact]
        public void WithoutInternetTheMenuOpensAtOnceWithThePlayerPrefsData()
        {
            // With no internet the login scene goes straight to the menu and uses only
            // PlayerPrefs.
            Application.internetReachability = NetworkReachability.NotReachable;
            PlayerPrefs.SetString("favName", "Bob");
            PlayerPrefs.SetInt("coins", 30);
            PlayerPrefs.SetInt("playerLevel", 2);
            PlayerPrefs.SetInt("experience", 120);
            SceneManager.LoadScene("login");
            Engine.Run(0.04f);
            Assert.Equal("NovoMenu", Scene);
            Assert.True(Engine.RunUntil(Scenes.MenuShown, 5f));
            Assert.Null(PlayFabHost.LoggedIn);
            // At level 2 the experience shows against 500, while level 1 shows 100 and level 3
            // shows 1500 in the other tests.
            Assert.Equal(new[] { "Bob", "30", "2", "120/500" }, new[] { Menu.playerNameUI.text, Menu.coinsText.text, Menu.levelText.text, Menu.experienceText.text });
            Assert.Equal(1, Player.GetComponentInChildren<MonkeyEquipmentManager>().bodySlot.childCount);
            Assert.False(Shown("Rankings") || Shown("FacebookLogin"));
        }

        [Fact]
        public void ASignInErrorIsRetriedTenTimesThenTheMenuOpens()
        {
            PlayFabHost.Reachable = false;
            Open();
            // The same error is logged 11 times: the first attempt plus ten retries.
            Assert.Equal(11, Debug.Lines.Count(l => l == "ServiceUnavailable: Could not reach the PlayFab service"));
            Assert.Equal("Wasn't able to connect, check your connection and try again", Tip);
        }

        [Fact]
        public void WithNoAnswerIn20SecondsTheMenuOpens()
        {
            PlayFabHost.Answering = false;
            SceneManager.LoadScene("login");
            // At 19.5 seconds the scene is still login; within 3 more seconds the menu is shown,
            // so the wait ends near the 20-second mark.
            Engine.Run(19.5f);
            Assert.Equal("login", Scene);
            Assert.True(Engine.RunUntil(Scenes.MenuShown, 3f));
            Assert.Equal("No answer from the servers, check your internet connection", Tip);
        }

        [Fact]
        public void ASignInEndingAfterTheTimeoutLeavesTheMenuOpen()
        {
            PlayFabHost.Reachable = false;
            SceneManager.LoadScene("login");
            // Steps of 2.5 seconds; the menu opens after the timeout while requests keep failing.
            Assert.True(Engine.RunUntil(() => Scene == "NovoMenu", 22f, 2.5f));
            var menu = Menu;
            PlayFabHost.Reachable = true;
            Engine.Run(5f, 2.5f);
            // Sign-in completes once PlayFab is reachable again. The captured menu compares
            // non-null only while it is not destroyed, so this shows the late answer did not tear
            // the menu down.
            Assert.True(PlayFabHost.LoggedIn != null && menu != null);
        }

        [Fact]
        public void ASecondBackendFacadeHandsOverItsTextSignsInAgainAndGoes()
        {
            var account = Returning();
            Open();
            PlayerManager.inGame = true;
            // Loading login while in game creates a second BackendFacade. It shows its
            // reconnecting text first, and one step later only one facade remains.
            SceneManager.LoadScene("login");
            Engine.Step();
            Assert.Equal("Reconnecting to the server", Text("infoText"));
            Engine.Step();
            Assert.Single(Object.FindObjectsOfType<BackendFacade>());
            Assert.False(PlayerManager.inGame);
            Assert.True(Engine.RunUntil(Scenes.MenuShown));
            // The sign-in after the handover reached the same returning account.
            Assert.Same(account, PlayFabHost.LoggedIn);
        }

        // The login scene's buttons.

        [Fact]
        public void LoginButtonsSignInWithTheInstallIdOrReportTheError()
        {
            LoginScene();
            // The new id is shown in the scene right away.
            BackendFacade.Instance.SetInstallId("dev-9");
            Assert.Equal("dev-9", Text("deviceIdText"));
            LeanLocalization.CurrentLanguage = "Portuguese";
            PlayFabHost.Reachable = false;
            Click("LoginPlayFabAnonymous");
            // While the request is pending the screen locker is up with its localized text; the
            // failed reply removes it and shows the error.
            Assert.Equal("Fazendo login no Playfab...", Text("lockerText"));
            Assert.True(Shown("ScreenLocker"));
            Engine.Step();
            Assert.Equal("ERRO ao logar no servidor", Text("infoText"));
            Assert.False(Shown("ScreenLocker"));

            LeanLocalization.CurrentLanguage = "English";
            PlayFabHost.Reachable = true;
            Click("LoginPlayFabAnonymous");
            Engine.Step();
            // After a successful reply the account uses the install id set above, and its PlayFab
            // id is shown.
            Assert.Equal("Downloading player data...", Text("infoText"));
            Assert.Equal("dev-9", PlayFabHost.LoggedIn.CustomId);
            Assert.Equal(PlayFabHost.LoggedIn.PlayFabId, Text("playFabIdText"));

            Click("GenerateInstallId");
            string id = PlayerPrefs.GetString("_install_id_");
            // A generated install id parses as a GUID, and EnterGame then signs in with it.
            Assert.True(System.Guid.TryParse(id, out _));
            Click("EnterGame");
            Assert.Equal("Fazendo login...", Text("lockerText"));
            Assert.True(Engine.RunUntil(Scenes.MenuShown));
            Assert.Equal(id, PlayFabHost.LoggedIn.CustomId);
        }

        [Fact]
        public void FacebookButtonsNeedAFacebookSignInAndLoginFacebookEntersWithTheLinkedAccount()
        {
            LoginScene();
            // No Facebook user has signed in yet, so each Facebook button reports its own error
            // without any request.
            Click("LoginPlayFabFacebook");
            Assert.Equal("Couldn't log into playfab with Facebook,\nYou're not connected to Facebook yet.", Text("infoText"));
            Click("LinkFacebook");
            Assert.Equal("Não é possível vincular PlayFab ao Facebook,\nporque não foi conectado ao Facebook ainda.", Text("infoText"));
            Click("LogoutFacebook");
            Assert.Equal("Erro: não está logado no Facebook.", Text("infoText"));
            // With no host user set, Facebook login ends as a cancelled login.
            Click("LoginFacebook");
            Engine.Step();
            Assert.Equal("Erro ao logar no Facebook.\nUser cancelled login: {\"cancelled\":true}", Text("infoText"));

            // An account already linked to the Facebook id fb1 exists, so signing in as fb1 enters
            // that account rather than a new one.
            var linked = PlayFabHost.CreateAccount("other");
            linked.FacebookId = "fb1";
            FB.HostUser = new AccessToken("tok1", "fb1");
            FB.HostUserName = "Ana";
            Click("LoginFacebook");
            Engine.Step();
            Assert.Equal("Logado no Facebook.", Text("infoText"));
            Assert.True(Engine.RunUntil(Scenes.MenuShown));
            Assert.Same(linked, PlayFabHost.LoggedIn);
            // The menu greets the player by the Facebook name.
            Assert.Equal("Welcome Ana", Tip);
        }

        [Fact]
        public void LinkFacebookAndLoginPlayFabFacebookFromTheLoginScene()
        {
            LoginScene();
            FB.HostUser = new AccessToken("tok1", "fb1");
            Click("LoginPlayFabAnonymous");
            // Anonymous sign-in plus Facebook login leaves this install signed in to its own
            // account, saved as own.
            BackendFacade.Instance.loginManager.FacebookLogin(() => { }, e => { });
            Engine.Step();
            var own = PlayFabHost.LoggedIn;
            Click("LoginPlayFabFacebook");
            Assert.Equal("Logging into Playfab using Facebook...", Text("lockerText"));
            Engine.Step();
            // No account has fb1 yet, so PlayFab reports AccountNotFound and the locker is
            // removed.
            Assert.Equal("Error logging into PlayFab using Facebook.\nAccountNotFound: User not found, ", Text("infoText"));
            Assert.False(Shown("ScreenLocker"));

            var other = PlayFabHost.CreateAccount("other");
            other.FacebookId = "fb1";
            Click("LinkFacebook");
            Assert.Equal("Vinculando PlayFab ao Facebook...", Text("infoText"));
            Engine.Step();
            // Linking fails while another account claims fb1 and succeeds once that claim is
            // cleared, which sets own's FacebookId.
            Assert.StartsWith("Vínculo: Erro ao logar no PlayFab usando Facebook.\nLinkedAccountAlreadyClaimed", Text("infoText"));
            other.FacebookId = null;
            Click("LinkFacebook");
            Engine.Step();
            Assert.Equal("Vínculo: Logado no PlayFab com sucesso usando Facebook.", Text("infoText"));
            Assert.Equal("fb1", own.FacebookId);

            Click("LoginPlayFabFacebook");
            Engine.Step();
            // With own now linked, Facebook sign-in succeeds and goes on to download player data.
            Assert.Equal("Logged into playfab using Facebook successfully.", Text("infoText"));
            Assert.Equal("Downloading player data...", Text("lockerText"));
            Click("LogoutFacebook");
            Assert.Equal("Logout feito no Facebook.", Text("infoText"));
            Assert.False(FB.IsLoggedIn);
        }

        // Player data.

        [Fact]
        public void AReturningPlayersDataIsLoadedFromPlayFab()
        {
            var account = Returning();
            account.Inventory.AddRange(new[] { "body_3", "feet_5" });
            account.Currencies["CO"] = 120;
            account.Currencies["GE"] = 7;
            account.Data["favName"] = "Kong";
            account.Data["weaponId"] = "2";
            account.Data["slots"] = "body_3,face_2,feet_1,handle_0,head_0,neck_2,special_0";
            account.Statistics["level"] = 3;
            account.Statistics["xp"] = 700;
            account.Statistics["kills"] = 9;
            account.Statistics["killsWeekly"] = 2;
            account.Statistics["averagePing"] = 80;
            Open();
            // The experience is shown against the level-3 total, 700 of 1500.
            Assert.Equal(new[] { "Kong", "120", "7", "3", "700/1500" }, new[] { Menu.playerNameUI.text, Menu.coinsText.text, Menu.gemsText.text, Menu.levelText.text, Menu.experienceText.text });
            // The slider is the same fraction: 0.7 / 1.5 ≈ 0.467, compared to three decimals.
            Assert.Equal(0.7f / 1.5f, Menu.levelSlider.value, 3);
            // Two inventory items count as two acquired, and the stored weaponId "2" maps to Fire.
            Assert.Equal((2, PlayerManagerBase.WeaponType.Fire, 9, "neck_2"), (Inv.ItensAcquired, Inv.WeaponId, Inv.PlayerKills, Inv.equippedItems[Slot.neck]));
            Assert.Equal((2, 80), (Inv.KillsWeekly, Inv.AveragePing));
            Assert.Equal("Body3(Clone)", Player.GetComponentInChildren<MonkeyEquipmentManager>().bodySlot.GetChild(0).name);
            // Inventory lines mark equipped items with [x] and unequipped ones with empty
            // brackets: body_3 is in the slots string, feet_5 is not.
            Assert.Contains("body_3 [x]", Inv.ToString());
            Assert.Contains("feet_5 [  ]", Inv.ToString());
        }

        [Fact]
        public void AFailedPlayFabLoadFallsBackToThePlayerPrefsOrTellsTheCaller()
        {
            Open();
            PlayerPrefs.SetInt("coins", 7);
            int loaded = 0, failed = 0;
            Inv.LoadPlayFabInventory(null, () => failed++);
            Engine.Step();
            PlayFabHost.Reachable = false;
            Inv.Load(() => loaded++);
            Engine.Step();
            // One success and one failure callback have run, and with PlayFab unreachable Load
            // fell back to the 7 coins in PlayerPrefs.
            Assert.Equal((1, 1, 7), (loaded, failed, Inv.Coins));
        }

        [Fact]
        public void EquipRulesKeepBodiesSpecialsMoustacheAndHeadsConsistent()
        {
            Engine.Build(Scenes.Login);
            Art.Register(6, 0, 0, 0, 2);
            // Lists the number after the underscore of each slot's item, in SlotId order, matching
            // the saved slots string.
            string Slots() => string.Join(",", Inv.equippedItems.OrderBy(e => e.Key).Select(e => e.Value.Split('_')[1]));
            Inv.EquipItem("body_3");
            Inv.EquipItem("neck_1");
            // Equipping body_3 also set the special entry to 2.
            Assert.Equal("3,0,0,0,0,1,2", Slots());
            Inv.EquipItem("face_16");
            Inv.EquipItem("head_4");
            // Equipping head_4 cleared face_16.
            Assert.Equal("3,0,0,0,4,1,2", Slots());
            Inv.EquipItem("face_16");
            // Equipping face_16 again cleared the head, so the two never stay together.
            Assert.Equal("3,16,0,0,0,1,2", Slots());
            Inv.EquipItem("special_5");
            // A special resets every other slot to 0.
            Assert.Equal("0,0,0,0,0,0,5", Slots());
            Inv.EquipItem("feet_2");
            // Any other item resets the special to 0.
            Assert.Equal("0,0,2,0,0,0,0", Slots());
            Inv.EquipItem("body_3");
            Inv.UnequipItem("body_3");
            // Unequipping the body returns both body and special to _0, and the change is saved to
            // PlayerPrefs.
            Assert.Equal("body_0,face_0,feet_2,handle_0,head_0,neck_0,special_0", PlayerPrefs.GetString("slots"));
            Inv.EquipItem("special_1");
            Inv.UnequipSlot(Slot.special);
            Assert.Equal("0,0,0,0,0,0,0", Slots());
        }

        // The menu.

        [Fact]
        public void TheMenuPlacesAndShowsANewPlayerAndStartsTheTutorial()
        {
            StartMenuManager.lastSceneId = 1;
            Open(tutorial: true);
            // A new player is placed here, facing 180 degrees, and lastSceneId is reset to 0.
            Assert.Equal(new Vector3(-8f, 0f, 6f), Player.transform.position);
            Assert.Equal(180f, Player.transform.Find("Base").localEulerAngles.y, 1);
            Assert.Equal(0, StartMenuManager.lastSceneId);
            Assert.Equal(new[] { "Zefir", "0", "0", "1", "0/100" }, new[] { Menu.playerNameUI.text, Menu.coinsText.text, Menu.gemsText.text, Menu.levelText.text, Menu.experienceText.text });
            // A new player's defaults, level 1 and the name Zefir, are also written to the
            // account.
            Assert.Equal((1, "Zefir"), (PlayFabHost.LoggedIn.Statistics["level"], PlayFabHost.LoggedIn.Data["favName"]));
            Assert.True(Controls);
            Assert.True(PlayerManager.onTutorial);
            Assert.True(Shown("TutorialObjects"));
            Assert.False(Shown("ShopDoor") || Shown("FacebookLogin") || Shown("NameInputPanel"));
        }

        [Fact]
        public void LevelUpsArePaidAndShownUntilNoLevelIsLeft()
        {
            var account = Returning();
            account.Data["favName"] = "Kong";
            account.Statistics["level"] = 1;
            account.Statistics["xp"] = 600;
            Open();
            var panel = Menu.levelUpPanel.GetComponent<LevelUpPanel>();
            Assert.True(panel.gameObject.activeSelf);
            // Level 1 with 600 XP levels up twice; the panel left open shows the last step, from 2
            // to 3, paying 500 coins and 100 gems.
            Assert.Equal(new[] { "You advanced from level 2 to ", "level 3", "500", "100" }, new[] { panel.previousLevel.text, panel.newLevelText.text, panel.coinsText.text, panel.gemsText.text });
            // The totals of 750 coins and 150 gems are more than the last step's reward, so both
            // level-ups were paid. The XP stays at 600, now against 1500.
            Assert.Equal(new[] { "3", "600/1500", "750", "150" }, new[] { Menu.levelText.text, Menu.experienceText.text, Menu.coinsText.text, Menu.gemsText.text });
            Assert.Equal((750, 150, 3), (account.Currencies["CO"], account.Currencies["GE"], account.Statistics["level"]));
        }

        // Name editing.

        [Fact]
        public void SaveNameKeepsANonEmptyNameLocallyAndOnPlayFab()
        {
            Open();
            Click("EditName");
            // An empty name is refused: the panel stays open and the shown name is unchanged.
            Menu.nameInput.GetComponent<InputField>().text = "";
            Click("SaveName");
            Assert.True(Shown("NameInputPanel"));
            Assert.Equal("Zefir", Menu.playerNameUI.text);
            Menu.nameInput.GetComponent<InputField>().text = "Kong";
            Click("SaveName");
            Engine.Step();
            Assert.False(Shown("NameInputPanel"));
            // A valid name is stored in four places: the UI, Photon, PlayerPrefs and the account
            // data.
            Assert.Equal(new[] { "Kong", "Kong", "Kong", "Kong" }, new[] { Menu.playerNameUI.text, PhotonNetwork.playerName, PlayerPrefs.GetString("favName"), PlayFabHost.LoggedIn.Data["favName"] });
        }

        // The statistics panel.

        [Fact]
        public void StatisticsPanelShowsItemsOfTheCatalogPlayTimeAndDistance()
        {
            Open();
            foreach (string id in new[] { "body_1", "body_2", "face_1" })
            {
                PlayFabHost.AddCatalogItem(new CatalogItem { ItemId = id });
            }
            Inv.ItensAcquired = 2;
            Inv.PlayTime = 3725;
            Inv.DistanceWalked = 999;
            Click("ShowInfos");
            Engine.Step();
            var info = Menu.PlayerInfosPanel.GetComponent<PlayerInfoPanel>();
            // The catalog has three items, so 2 acquired shows "2/3". 3725 seconds is 1 h 2 min 5
            // s, shown "1:02:05", and 999 is still shown in metres.
            Assert.Equal(new[] { "2/3", "1:02:05", "999m" }, new[] { info.itensAcquired.text, info.playTime.text, info.distanceWalked.text });
            Inv.DistanceWalked = 2500;
            PlayFabHost.Reachable = false;
            Click("ShowInfos");
            Engine.Step();
            // From 1000 up the distance is shown in km, so 2500 becomes "2.5km". With PlayFab
            // unreachable the item count still reads "2/3".
            Assert.Equal(new[] { "2/3", "2.5km" }, new[] { info.itensAcquired.text, info.distanceWalked.text });
            Click("CloseInfos");
            Assert.False(info.gameObject.activeSelf);
        }

        // Leaderboards.

        [Fact]
        public void LeaderboardsListRowsInTurnColoursWithTheOwnRowHighlighted()
        {
            var ana = PlayFabHost.CreateAccount("a");
            ana.Statistics["kills"] = 30;
            ana.Data["favName"] = "Ana";
            PlayFabHost.CreateAccount("b").Statistics["kills"] = 10;
            Returning().Statistics["kills"] = 5;
            Open();
            Click("RankingTop");
            Assert.True(Shown("RankingWindow") && Shown("Loading"));
            Assert.True(Engine.RunUntil(() => !Shown("Loading"), 1f));
            var rows = Menu.rankingContainer.GetComponentsInChildren<RankingPanel>();
            // Rows are ordered by kills. Account b has no favName and is shown as "Anonymous
            // User", and the signed-in player shows the default name Zefir.
            Assert.Equal(new[] { "#1 Ana 30", "#2 Anonymous User 10", "#3 Zefir 5" }, rows.Select(r => r.placement.text + " " + r.playerName.text + " " + r.statisticNumber.text));
            // Other rows alternate grey and white, while the player's own row is green.
            Assert.Equal(new Color[] { new Color32(165, 165, 165, 82), new Color32(255, 255, 255, 82), new Color32(80, 255, 50, 82) }, rows.Select(r => r.panelImage.color));
            Assert.Equal((Color)new Color32(255, 200, 0, 255), rows[2].playerName.color);

            PlayFabHost.Reachable = false;
            // A failed Around-Me request still removes the loading indicator.
            Click("RankingAroundMe");
            Assert.True(Engine.RunUntil(() => !Shown("Loading"), 1f));
            PlayFabHost.Reachable = true;
            Click("RankingTop");
            Engine.Step();
            // Making PlayFab unreachable while the Top request is pending also ends loading.
            PlayFabHost.Reachable = false;
            Assert.True(Engine.RunUntil(() => !Shown("Loading"), 1f));
            PlayFabHost.Reachable = true;
            Click("RankingAroundMe");
            Engine.Run(0.1f);
            // After these failures the container holds exactly three rows, one per account.
            Assert.Equal(3, Menu.rankingContainer.transform.childCount);
        }

        [Fact]
        public void ARankingAnswersOnceWhenEmptyOrWhenNamesFail()
        {
            Open();
            int loads = 0, errors = 0;
            // Four requests are made: top and around-me for a statistic with no entries, and the
            // same two for kills.
            foreach (string stat in new[] { "none", "kills" })
            {
                Inv.GetRanking(stat, false, r => loads++, () => errors++);
                Inv.GetRanking(stat, true, r => loads++, () => errors++);
            }
            PlayFabHost.CreateAccount("a").Statistics["kills"] = 1;
            PlayFabHost.CreateAccount("b").Statistics["kills"] = 2;
            Engine.Step();
            PlayFabHost.Reachable = false;
            Engine.Step();
            // Each of the four answers exactly once, two as loads and two as errors.
            Assert.Equal((2, 2), (loads, errors));
        }

        // Facebook from the menu.

        [Fact]
        public void FacebookLoginFromTheMenuLinksTheAccountAndPays500Coins()
        {
            Open();
            var own = PlayFabHost.LoggedIn;
            FB.HostUser = new AccessToken("tok1", "fb1");
            FB.HostUserName = "Ana";
            var menu = Menu;
            Click("FacebookLogin");
            // Pressing the button takes the controls away and hides it while the login runs.
            Assert.False(Controls || Shown("FacebookLogin"));
            // The menu reloads, so the captured menu becomes destroyed before the new one is
            // shown.
            Assert.True(Engine.RunUntil(() => menu == null && Scenes.MenuShown()));
            // Linking fb1 to the player's own account pays 500 coins.
            Assert.Equal(("fb1", 500), (own.FacebookId, own.Currencies["CO"]));
            Assert.Equal("500", Menu.coinsText.text);
            Assert.Equal("Ana", BackendFacade.Instance.loginManager.FacebookName);
            // While signed in to Facebook the button stays hidden.
            Menu.EnableFBButton();
            Assert.False(Shown("FacebookLogin"));
        }

        [Fact]
        public void FacebookLoginFailuresGiveTheControlsBack()
        {
            Open();
            var own = PlayFabHost.LoggedIn;
            // With no Facebook user the login fails and gives the controls and the button back; a
            // silent cancel does the same.
            Click("FacebookLogin");
            Engine.Step();
            Assert.True(Controls && Shown("FacebookLogin"));
            FB.HostCancelsSilently = true;
            Click("FacebookLogin");
            Engine.Step();
            Assert.True(Controls && Shown("FacebookLogin"));

            // fb1 belongs to another account, so linking fails; the scene goes through login and
            // back to the menu.
            PlayFabHost.CreateAccount("other").FacebookId = "fb1";
            FB.HostUser = new AccessToken("tok1", "fb1");
            FB.HostUserName = "Ana";
            var controls = Player.GetComponent<LocalActionController>();
            Click("FacebookLogin");
            Assert.True(Engine.RunUntil(() => Scene == "login"));
            Assert.True(controls.enabled);
            Assert.True(Engine.RunUntil(Scenes.MenuShown));
            // The player's own account is left unlinked and unpaid.
            Assert.Equal((null, 0), (own.FacebookId, own.Currencies["CO"]));
            FB.LogOut();
            Menu.EnableFBButton();
            Assert.True(Shown("FacebookLogin"));
            Click("FacebookLogin");
            Engine.Step();
            // Logging out of Facebook while its login is pending also gives the controls and the
            // button back.
            FB.LogOut();
            Engine.Step();
            Assert.True(Controls && Shown("FacebookLogin"));
        }

        // The menu's other buttons.

        [Fact]
        public void MenuButtonsUpdateTheHudSelectTheWeaponAndLeave()
        {
            Open();
            Menu.WeaponSelect(2);
            // Weapon 2 is Fire, the same mapping as the stored weaponId "2".
            Assert.Equal(PlayerManagerBase.WeaponType.Fire, Inv.WeaponId);
            PlayFabHost.LoggedIn.Currencies["CO"] = 42;
            Click("UpdateHUDFromServer");
            Engine.Run(0.1f);
            Assert.Equal("42", Menu.coinsText.text);
            Inv.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 8);
            Engine.Step();
            PlayFabHost.Reachable = false;
            bool paid = true;
            // With PlayFab unreachable the coin grant reports false to its callback.
            Inv.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 5, ok => paid = ok);
            Engine.Step();
            Menu.UpdateGemCount();
            // The gem HUD reflects the 8 gems added while PlayFab was reachable.
            Assert.Equal("8", Menu.gemsText.text);
            Menu.UpdateHUDFromLocal();
            PlayFabHost.Reachable = true;
            Assert.False(paid);
            // The local refresh keeps the coins from the last server read, 42.
            Assert.Equal("42", Menu.coinsText.text);

            // Fifteen presses leave the counter's text disabled and the sixteenth enables it
            // again.
            for (int i = 0; i < 15; i++)
            {
                Click("IncrementFPS");
            }
            Assert.False(GameObject.Find("FramerateCounter").GetComponentInChildren<Text>().enabled);
            Click("IncrementFPS");
            Assert.True(GameObject.Find("FramerateCounter").GetComponentInChildren<Text>().enabled);

            var menu = Menu;
            Click("MainMenu");
            Engine.Step();
            // MainMenu reloads the menu scene: the old manager is destroyed and a new one exists.
            Assert.True(menu == null && Menu != null);
            Assert.True(Engine.RunUntil(Scenes.MenuShown));
            Click("Play");
            Engine.Step();
            // Play leaves for the launch scene with Photon's player name set to the default Zefir.
            Assert.Equal(("05LaunchScene", "Zefir"), (Scene, PhotonNetwork.playerName));
        }

        // Portals and scene changes.

        [Fact]
        public void TheMenuMonkeyIdlesAfterTenSecondsWithoutInputAndMovingEndsIt()
        {
            Open();
            Animator body = Player.GetComponent<PlayerManager>().BodyAnimator;
            // Nine seconds without input are not yet idle; by eleven the idle flag is set.
            Engine.Run(9f);
            Assert.False(body.GetBool("Idle"));
            Engine.Run(2f);
            Assert.True(body.GetBool("Idle"));
            // Any movement input clears the idle flag.
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetAxis("Horizontal", 1f);
            Engine.Run(0.1f);
            Assert.False(body.GetBool("Idle"));
        }

        [Fact]
        public void OnTheTutorialOnlyTheNextPortalLetsThePlayerIn()
        {
            Open(tutorial: true);
            Walk("RacePortal");
            // In the tutorial the wrong portal logs a hint and takes the controls away for a
            // moment.
            Assert.Contains("Wrong portal, follow the arrow to the right portal.", Debug.Lines);
            Assert.False(Controls);
            Engine.Run(0.6f);
            Assert.True(Controls);
            // The player is moved more than one unit away from the wrong portal, so it does not
            // trigger again.
            Assert.True(Vector3.Distance(Player.transform.position, GameObject.Find("RacePortal").transform.position) > 1f);
            Walk("ArenaPortal");
            Assert.True(GameObject.Find("ArenaPortal").GetComponent<AudioSource>().isPlaying);
            // The right portal plays its sound and shows one of two tips before scene "05" loads.
            Assert.Contains(Tip, new[] { "Tip: water beats fire", "Tip: punch beats water" });
            Assert.True(Engine.RunUntil(() => Scene == "05", 2f));
        }

        [Fact]
        public void PortalsFadeToAPlaceOrCheckTheSignInBeforeLeavingTheScene()
        {
            Open();
            Walk("RangePortal");
            // RangePortal hides the DualStickRig and the HUD and takes the controls during the
            // fade.
            Assert.False(Shown("DualStickRig") || Shown("Hud") || Controls);
            Assert.True(Engine.RunUntil(() => Controls, 2f));
            // The player reappears at the range position, and the HUD comes back a moment later.
            Assert.Equal(new Vector3(65f, 0f, -175f), Player.transform.position);
            Assert.True(Engine.RunUntil(() => Shown("DualStickRig") && Shown("Hud"), 1f));
            Assert.False(PortalBehaviour.destinySet);

            Application.internetReachability = NetworkReachability.NotReachable;
            Walk("ArenaPortal");
            // Without internet the arena portal logs the message and does not leave the scene.
            Assert.Contains("No internet connection", Debug.Lines);
            Engine.Run(0.6f);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            NetworkManager.gameMode = 0;
            Walk("RacePortal");
            // RacePortal sets the game mode to 3 before the launch scene loads.
            Assert.Equal(3, NetworkManager.gameMode);
            Assert.True(Engine.RunUntil(() => Scene == "05LaunchScene", 2f));
        }

        [Fact]
        public void ABillboardClickWalksThePlayerToItsPortalAndTheShopDoorTakesOnlyThePlayer()
        {
            Open();
            var ball = new GameObject("Ball").AddComponent<SphereCollider>();
            // A collider that is not the player touching the shop door leaves the scene unchanged.
            ball.transform.position = GameObject.Find("ShopDoor").transform.position;
            Engine.Step();
            Assert.Equal("NovoMenu", Scene);
            // Clicking a billboard makes the player run to its portal, which sets game mode 1.
            GameObject.Find("ArenaBillboard").GetComponent<BillboardBehaviour>().OnPointerClick(null);
            Assert.True(Player.GetComponent<PlayerManager>().Animator.GetBool("isRunning"));
            Assert.True(Engine.RunUntil(() => Scene == "05LaunchScene", 3f));
            Assert.Equal(1, NetworkManager.gameMode);

            SceneManager.LoadScene("NovoMenu");
            Assert.True(Engine.RunUntil(Scenes.MenuShown));
            // The player walking straight into the shop door loads the shop scene.
            Walk("ShopDoor", 0f);
            Assert.Equal("Shop", Scene);
        }
    }
}
