/*
 * Runs the main menu scene. Start places the player model by the static lastSceneId left by the
 * previous scene and hides offline-only objects, then LoadInfo runs one second later. LoadInfo
 * loads the inventory from the backend and fills the name, currency and experience HUD. The first
 * load runs CheckLevelUp, which grants each level the stored experience already covers, saves, and
 * calls LoadInfo again; that second pass assembles the equipment and starts the fade. Renaming,
 * weapon choice, Facebook linking and two leaderboard views share this component, the leaderboards
 * sharing one container and the processingRank guard.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Prototype;
using UnityEngine.SceneManagement;
using PlayFab.ClientModels;

public class StartMenuManager : MonoBehaviour
{

    /// <summary>
    /// Cached display name, filled from the inventory in LoadInfo and replaced by SaveName; Play
    /// hands it to Photon again.
    /// </summary>
    private string FavName;
    public GameObject tutorialObjects;
    /// <summary>
    /// Hidden by LoadInfo while the tutorial has not been completed.
    /// </summary>
    public GameObject[] forbiddenObjectsTutorial;
    /// <summary>
    /// Hidden in Start when there is no PlayFab login.
    /// </summary>
    public GameObject[] forbiddenObjectsOffline;
    public GameObject nameInput;
    public Text coinsText;
    public Text gemsText;
    public GameObject nameInputPanel;
    public GameObject PlayerInfosPanel;
    public GameObject player;
    public Text playerNameUI;
    public Text levelText;
    public Text experienceText;
    public Slider levelSlider;
    /// <summary>
    /// Static so it survives scene loads: other scenes set it before coming back here
    /// (TargetShootingManager.CancelWait sets 2), and Start resets it to 0 after choosing the spawn
    /// point, so a later plain entry uses the default position.
    /// </summary>
    public static int lastSceneId = 0;
    public FadingEffect fadingEffect;
    public GameObject levelUpPanel;
    public GameObject facebookLoginButton;

    private LevelUpPanel levelUpPanelClass;
    /// <summary>
    /// False until the first inventory load finishes; it separates the first LoadInfo pass, which
    /// runs CheckLevelUp, from later passes, which assemble the equipment and start the fade.
    /// </summary>
    private bool initialized = false;

    private void Start()
    {

        // Values 1 and 2 have their own spawn points; any other value, including 0, uses the
        // default.
        switch (lastSceneId)
        {
            default:
                player.transform.position = new Vector3(0.7f, 0, 5.5f);
                break;
            case 1:
                player.transform.position = new Vector3(-8, 0, 6);
                break;
            case 2:
                player.transform.position = new Vector3(65, 0, -175);
                break;
        }

        // Turns the parent of the equipment model to 180 degrees about Y.
        player.GetComponentInChildren<MonkeyEquipmentManager>().transform.parent.localEulerAngles = new Vector3(0, 180, 0);
        // Stays disabled until the inventory callback in LoadInfo enables it again.
        player.GetComponent<LocalActionController>().enabled = false;

        lastSceneId = 0;

        if (!BackendFacade.Instance.loginManager.IsPlayFabLoggedIn())
        {
            foreach (GameObject obj in forbiddenObjectsOffline)
            {
                obj.SetActive(false);
            }
        }

        Debug.Log("favName: " + BackendFacade.Instance.inventoryManager.FavName);

        // Invoke finds LoadInfo by its name as a string, so renaming the method breaks this
        // delayed call.
        Invoke("LoadInfo", 1f);
    }

    /// <summary>
    /// After BackendFacade.incrementFPS, checks BackendFacade.showFPS and enables the text under
    /// "FramerateCounter" once it exceeds 15; nothing here disables it again.
    /// </summary>
    public void IncrementFPS()
    {
        BackendFacade.Instance.incrementFPS();
        if (BackendFacade.showFPS > 15)
        {
            GameObject.Find("FramerateCounter").GetComponentInChildren<Text>().enabled = true;
        }
    }


    /// <summary>
    /// Grants at most one level per call and calls itself again until the stored experience stops
    /// reaching the next threshold. Each step adds coins (CO) and gems (GE) on the server, raises
    /// PlayerLevel and sets up the level-up panel, so after a multi-level jump the panel shows the
    /// last level reached. Example: level 1 with 600 experience reaches level 2 (250 coins, 50
    /// gems); the next call sees 600 &gt;= 500 and reaches level 3 (500, 100); then 600 &lt; 1500
    /// stops it. Levels 10 and above match no case.
    /// </summary>
    public void CheckLevelUp()
    {
        int level = BackendFacade.Instance.inventoryManager.PlayerLevel;
        int experience = BackendFacade.Instance.inventoryManager.Experience;

        // levelUpPanel must carry a LevelUpPanel component, since SetupPanel is called on the
        // result in every branch.
        levelUpPanelClass = levelUpPanel.GetComponent<LevelUpPanel>();

        switch (level)
        {
            case 1:
                if (experience >= 100)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 250);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 50);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 2;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(2, 250, 50);
                }
                break;
            case 2:
                if (experience >= 500)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 500);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 100);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 3;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(3, 500, 100);
                }
                break;
            case 3:
                if (experience >= 1500)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 1000);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 150);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 4;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(4, 1000, 150);
                }
                break;
            case 4:
                if (experience >= 3000)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 1500);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 200);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 5;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(5, 1500, 200);
                }
                break;
            case 5:
                if (experience >= 5000)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 2000);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 250);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 6;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(6, 2000, 250);
                }
                break;
            case 6:
                if (experience >= 10000)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 5000);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 300);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 7;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(7, 5000, 300);
                }
                break;
            case 7:
                if (experience >= 25000)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 15000);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 350);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 8;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(8, 15000, 350);
                }
                break;
            case 8:
                if (experience >= 50000)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 25000);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 400);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 9;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(9, 25000, 400);
                }
                break;
            case 9:
                if (experience >= 100000)
                {
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 50000);
                    BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 500);
                    BackendFacade.Instance.inventoryManager.PlayerLevel = 10;
                    levelUpPanel.SetActive(true);
                    levelUpPanelClass.SetupPanel(10, 50000, 500);
                }
                break;
        }

        // An unchanged level means no threshold was met, so the inventory is saved and the HUD
        // reloaded; a raised level goes round again with the same experience. LoadInfo's
        // experience table must keep the same thresholds as this switch.
        if (BackendFacade.Instance.inventoryManager.PlayerLevel == level)
        {
            BackendFacade.Instance.inventoryManager.Save();
            LoadInfo();
        }
        else
        {
            CheckLevelUp();
        }
    }

    /// <summary>
    /// Everything shown is written inside the load callback, so the HUD reflects the inventory as
    /// the backend returned it.
    /// </summary>
    private void LoadInfo()
    {
        // The Facebook button only stays visible when PlayFab is logged in and Facebook is not;
        // EnableFBButton applies the opposite check to show it again.
        if (!BackendFacade.Instance.loginManager.IsPlayFabLoggedIn() || BackendFacade.Instance.loginManager.isFacebookLoggedIn())
        {
            facebookLoginButton.SetActive(false);
        }
        BackendFacade.Instance.inventoryManager.Load(() =>
        {

            FavName = BackendFacade.Instance.inventoryManager.FavName;
            playerNameUI.text = FavName;
            // Keeps the Photon network name in step with the stored name.
            PhotonNetwork.playerName = FavName;

            // nameInput may be unassigned, so its field is only filled when present.
            if (nameInput != null)
            {
                nameInput.GetComponent<InputField>().text = FavName;
            }

            coinsText.text = BackendFacade.Instance.inventoryManager.Coins.ToString();
            gemsText.text = BackendFacade.Instance.inventoryManager.Gems.ToString();
            levelText.text = BackendFacade.Instance.inventoryManager.PlayerLevel.ToString();

            int experience = BackendFacade.Instance.inventoryManager.Experience;

            // Shows experience against the next level's threshold from CheckLevelUp, with the
            // slider as the fraction: 250 experience at level 2 gives "250/500" and 0.5. Level 10
            // and above show the raw number and leave the slider unchanged.
            switch (BackendFacade.Instance.inventoryManager.PlayerLevel)
            {
                case 1:
                    experienceText.text = experience + "/100";
                    levelSlider.value = experience / 100f;
                    break;
                case 2:
                    experienceText.text = experience + "/500";
                    levelSlider.value = experience / 500f;
                    break;
                case 3:
                    experienceText.text = experience + "/1500";
                    levelSlider.value = experience / 1500f;
                    break;
                case 4:
                    experienceText.text = experience + "/3000";
                    levelSlider.value = experience / 3000f;
                    break;
                case 5:
                    experienceText.text = experience + "/5000";
                    levelSlider.value = experience / 5000f;
                    break;
                case 6:
                    experienceText.text = experience + "/10000";
                    levelSlider.value = experience / 10000f;
                    break;
                case 7:
                    experienceText.text = experience + "/25000";
                    levelSlider.value = experience / 25000f;
                    break;
                case 8:
                    experienceText.text = experience + "/50000";
                    levelSlider.value = experience / 50000f;
                    break;
                case 9:
                    experienceText.text = experience + "/100000";
                    levelSlider.value = experience / 100000f;
                    break;
                default:
                    experienceText.text = experience + "";
                    break;
            }

            nameInputPanel.SetActive(false);
            // Control comes back only here, after the data has loaded; Start and FacebookLogin
            // turn it off.
            player.GetComponent<LocalActionController>().enabled = true;

            // A missing "doneTutorial" key reads as 0, so a first run starts in tutorial mode with
            // the Facebook button and the tutorial-forbidden objects hidden.
            if (PlayerPrefs.GetInt("doneTutorial", 0) < 1)
            {
                facebookLoginButton.SetActive(false);
                PlayerManager.onTutorial = true;
                PlayerManager.tutorialStatus = 0;
                tutorialObjects.SetActive(true);

                foreach (GameObject obj in forbiddenObjectsTutorial)
                {
                    obj.SetActive(false);
                }
            }

            // The first pass hands over to CheckLevelUp, which ends by calling LoadInfo again;
            // that pass and every later one take the else branch.
            if (!initialized)
            {
                initialized = true;
                CheckLevelUp();
            }
            else
            {
                player.GetComponentInChildren<MonkeyEquipmentManager>().Assemble(false);
                fadingEffect.Init();
            }
        });
    }

    /// <summary>
    /// Redraws only the gem count from the inventory values already held, without a server request.
    /// </summary>
    public void UpdateGemCount()
    {
        gemsText.text = BackendFacade.Instance.inventoryManager.Gems + "";
    }

    /// <summary>
    /// Reloads the inventory from the server before redrawing coins and gems; UpdateHUDFromLocal
    /// draws the values already held at once.
    /// </summary>
    public void UpdateHUDFromServer()
    {
        BackendFacade.Instance.inventoryManager.Load(() =>
        {
            coinsText.text = BackendFacade.Instance.inventoryManager.Coins + "";
            gemsText.text = BackendFacade.Instance.inventoryManager.Gems + "";
        });
    }

    public void UpdateHUDFromLocal()
    {
        coinsText.text = BackendFacade.Instance.inventoryManager.Coins + "";
        gemsText.text = BackendFacade.Instance.inventoryManager.Gems + "";
    }

    public void EditName()
    {
        nameInputPanel.SetActive(true);
    }

    public void ShowInfos()
    {
        PlayerInfosPanel.SetActive(true);
    }

    public void CloseInfos()
    {
        PlayerInfosPanel.SetActive(false);
    }

    /// <summary>
    /// Empty input is ignored and leaves the panel open; otherwise the name goes to the inventory
    /// and to Photon and is saved before the panel closes.
    /// </summary>
    public void SaveName()
    {
        if (nameInput.GetComponent<InputField>().text != "")
        {
            FavName = nameInput.GetComponent<InputField>().text;
            BackendFacade.Instance.inventoryManager.FavName = FavName;
            PhotonNetwork.playerName = FavName;
            BackendFacade.Instance.inventoryManager.Save();
            playerNameUI.text = FavName;
            nameInputPanel.SetActive(false);
        }
    }

    public void MainMenu()
    {
        SceneManager.LoadScene("NovoMenu");
    }

    /// <summary>
    /// Leaves the current Photon connection before loading the launch scene.
    /// </summary>
    public void Play()
    {
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene("05LaunchScene");
        PhotonNetwork.playerName = FavName;
    }

    /// <summary>
    /// The int comes straight from the caller and is cast to WeaponType without a range check, so
    /// any value is stored as it is.
    /// </summary>
    public void WeaponSelect(int weaponId)
    {
        BackendFacade.Instance.inventoryManager.WeaponId = (PlayerManagerBase.WeaponType)weaponId;
    }

    /// <summary>
    /// Turns off player control and hides the button while the Facebook login runs. On success
    /// PlayFab is linked to Facebook, 500 coins are granted and BackendFacade.AutoLoginOk takes
    /// over; a failed link restores control and loads the "login" scene; a failed Facebook login
    /// logs the error and restores both control and the button.
    /// </summary>
    public void FacebookLogin()
    {
        player.GetComponent<LocalActionController>().enabled = false;
        facebookLoginButton.SetActive(false);
        BackendFacade.Instance.loginManager.FacebookLogin(() =>
        {
            BackendFacade.Instance.loginManager.PlayFabLinkFacebook(() =>
            {
                BackendFacade.Instance.Log("BackendFacade.AutoLogin", "playfab linkado com facebook");
                BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 500);
                BackendFacade.Instance.AutoLoginOk();
            }, (string error) =>
            {
                BackendFacade.Instance.Log("BackendFacade.AutoLogin", "erro no link do playfab com facebook");
                player.GetComponent<LocalActionController>().enabled = true;
                SceneManager.LoadScene("login");
            });

        }, (string errorMsg) =>
        {
            Debug.LogError(errorMsg);
            player.GetComponent<LocalActionController>().enabled = true;
            facebookLoginButton.SetActive(true);
        }, true);
    }

    /// <summary>
    /// Calls GetRanking with its flag set to true; SetLeaderboardTop is the same except for passing
    /// false, so changes to one body belong in both.
    /// </summary>
    public void SetLeaderboardPlayer(string statisticName)
    {
        // The panel is shown before the guard, so a click during a pending request still opens it
        // without starting a second request.
        rankingContainer.transform.parent.parent.parent.gameObject.SetActive(true);
        if (processingRank)
        {
            return;
        }
        // Cleared in both the success and the failure callback; until one of them runs, both
        // leaderboard methods return early.
        processingRank = true;
        bool cycle = true;
        rankingLoadingAnim.SetActive(true);
        // Rows from the previous request are destroyed before the new request starts.
        if (rankingContainer.transform.childCount > 0)
        {
            foreach (Transform oldPanel in rankingContainer.transform)
            {
                Destroy(oldPanel.gameObject);
            }
        }
        BackendFacade.Instance.inventoryManager.GetRanking(statisticName, true, (Dictionary<PlayerLeaderboardEntry, string> ranking) =>
        {
            // Taken from the first entry the enumeration yields, so the player's offset is counted
            // from the top of this list.
            int firstPlace = -1;
            Vector3 ownerPosition = Vector3.zero;
            foreach (KeyValuePair<PlayerLeaderboardEntry, string> entry in ranking)
            {

                if (firstPlace == -1)
                {
                    firstPlace = entry.Key.Position;
                }

                RankingPanel newPanel = Instantiate(rankingPanelPrefab, rankingContainer.transform).GetComponent<RankingPanel>();
                // Rows alternate grey and white tints, starting with grey.
                if (cycle)
                {
                    newPanel.panelImage.color = new Color32(165, 165, 165, 82);
                }
                else
                {
                    newPanel.panelImage.color = new Color32(255, 255, 255, 82);
                }

                // Position counts from zero, so position 0 shows as "#1".
                newPanel.placement.text = "#" + (entry.Key.Position + 1);
                newPanel.playerName.text = entry.Value;
                newPanel.statisticNumber.text = entry.Key.StatValue.ToString();

                // The player's own row gets a green tint and gold text, and its offset is 97 units
                // per row below the first entry: first entry at position 40 and the player at 45
                // gives y = 485. If the player is not in the list, ownerPosition stays zero.
                if (entry.Key.PlayFabId == BackendFacade.Instance.loginManager.PlayFabId)
                {
                    newPanel.panelImage.color = new Color32(80, 255, 50, 82);
                    newPanel.placement.color = new Color32(255, 200, 0, 255);
                    newPanel.playerName.color = new Color32(255, 200, 0, 255);
                    newPanel.statisticNumber.color = new Color32(255, 200, 0, 255);
                    ownerPosition = new Vector3(0, 97 * (entry.Key.Position - firstPlace), 0);
                }
                cycle = !cycle;
            }
            rankingLoadingAnim.SetActive(false);
            StartCoroutine(SetContentPosition(ownerPosition));
            processingRank = false;
        }, () =>
        {
            rankingLoadingAnim.SetActive(false);
            processingRank = false;
        }, 20);
    }

    /// <summary>
    /// Same flow as SetLeaderboardPlayer, with GetRanking's flag set to false.
    /// </summary>
    public void SetLeaderboardTop(string statisticName)
    {
        rankingContainer.transform.parent.parent.parent.gameObject.SetActive(true);
        if (processingRank)
        {
            return;
        }
        processingRank = true;
        bool cycle = true;
        rankingLoadingAnim.SetActive(true);
        if (rankingContainer.transform.childCount > 0)
        {
            foreach (Transform oldPanel in rankingContainer.transform)
            {
                Destroy(oldPanel.gameObject);
            }
        }

        BackendFacade.Instance.inventoryManager.GetRanking(statisticName, false, (Dictionary<PlayerLeaderboardEntry, string> ranking) =>
        {
            int firstPlace = -1;
            Vector3 ownerPosition = Vector3.zero;
            foreach (KeyValuePair<PlayerLeaderboardEntry, string> entry in ranking)
            {

                if (firstPlace == -1)
                {
                    firstPlace = entry.Key.Position;
                }

                RankingPanel newPanel = Instantiate(rankingPanelPrefab, rankingContainer.transform).GetComponent<RankingPanel>();
                if (cycle)
                {
                    newPanel.panelImage.color = new Color32(165, 165, 165, 82);
                }
                else
                {
                    newPanel.panelImage.color = new Color32(255, 255, 255, 82);
                }

                newPanel.placement.text = "#" + (entry.Key.Position + 1);
                newPanel.playerName.text = entry.Value;
                newPanel.statisticNumber.text = entry.Key.StatValue.ToString();

                if (entry.Key.PlayFabId == BackendFacade.Instance.loginManager.PlayFabId)
                {
                    newPanel.panelImage.color = new Color32(80, 255, 50, 82);
                    newPanel.placement.color = new Color32(255, 200, 0, 255);
                    newPanel.playerName.color = new Color32(255, 200, 0, 255);
                    newPanel.statisticNumber.color = new Color32(255, 200, 0, 255);
                    ownerPosition = new Vector3(0, 97 * (entry.Key.Position - firstPlace), 0);
                }
                cycle = !cycle;
            }
            rankingLoadingAnim.SetActive(false);
            StartCoroutine(SetContentPosition(ownerPosition));
            processingRank = false;
        }, () =>
        {
            rankingLoadingAnim.SetActive(false);
            processingRank = false;
        }, 20);
    }

    /// <summary>
    /// Waits for the next fixed-update step and then moves the container, so the move comes after
    /// the callback has created the new rows.
    /// </summary>
    private IEnumerator SetContentPosition(Vector3 position)
    {
        yield return new WaitForFixedUpdate();
        rankingContainer.transform.localPosition = position;
    }

    /// <summary>
    /// The opposite of LoadInfo's hide condition: shown only when logged into PlayFab and not into
    /// Facebook.
    /// </summary>
    public void EnableFBButton()
    {
        if (BackendFacade.Instance.loginManager.IsPlayFabLoggedIn() && !BackendFacade.Instance.loginManager.isFacebookLoggedIn())
        {
            facebookLoginButton.SetActive(true);
        }
    }

    public GameObject rankingContainer;
    public GameObject rankingPanelPrefab;
    public GameObject rankingLoadingAnim;

    /// <summary>
    /// True while a ranking request is pending.
    /// </summary>
    bool processingRank = false;
}
