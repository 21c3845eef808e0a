/*
 * Fills a statistics panel. SetStatistics asks PlayFab for the item catalog to learn the total
 * item count, then SetInfoTexts writes each counter from the inventory manager into its text
 * field. On success the count is cached in PlayerPrefs; on error the cached count is used, or 70
 * if none is stored, so the panel is filled either way.
 */
using PlayFab.ClientModels;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;

namespace Prototype
{
    public class PlayerInfoPanel : MonoBehaviour
    {
        public Text itensAcquired;
        public Text playTime;
        public Text distanceWalked;
        public Text killsText;
        public Text shotDeathsText;
        public Text acidDeathsText;
        public Text trapDeathsText;
        public Text shotsFired;
        public Text shotsHit;
        public Text shotsTaken;
        public Text healthRefills;
        public Text weaponChanges;
        public Text trapsActivated;
        public Text trapsTriggered;
        public Text raceWins;
        public Text targetShootingWins;
        public Text rumbleWins;

        /// <summary>
        /// The total shown after the slash in the acquired-items text.
        /// </summary>
        int totalItens;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public void SetStatistics()
        {
            // The call is asynchronous, so the texts are written only when one of the two
            // callbacks runs.
            PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest() { CatalogVersion = "Main Catalog" },
            result =>
            {
                totalItens = result.Catalog.Count;
                PlayerPrefs.SetInt("totalItensCount", totalItens);
                SetInfoTexts();
            },
            error =>
            {
                totalItens = PlayerPrefs.GetInt("totalItensCount", 70);
                SetInfoTexts();
            });
        }

        void SetInfoTexts()
        {
            itensAcquired.text = BackendFacade.Instance.inventoryManager.ItensAcquired + "/" + totalItens;

            int s = BackendFacade.Instance.inventoryManager.PlayTime;

            // PlayTime is in seconds; 3725 shows as 1:02:05, and hours keep counting past 24.
            playTime.text = string.Format("{0:D}:{1:D2}:{2:D2}",
                                              s / 3600, (s / 60) % 60, s % 60);

            int distance = BackendFacade.Instance.inventoryManager.DistanceWalked;

            // 1500 shows as "1.5km" in the current culture's number format, and 999 shows as
            // "999m".
            distanceWalked.text = distance >= 1000 ? (distance / 1000.0f).ToString("n1") + "km" : distance + "m";

            killsText.text = BackendFacade.Instance.inventoryManager.PlayerKills.ToString();

            shotDeathsText.text = BackendFacade.Instance.inventoryManager.ShotDeaths.ToString();

            acidDeathsText.text = BackendFacade.Instance.inventoryManager.AcidDeaths.ToString();

            // This field shows the LaserDeaths counter.
            trapDeathsText.text = BackendFacade.Instance.inventoryManager.LaserDeaths.ToString();

            shotsFired.text = BackendFacade.Instance.inventoryManager.ShotsFired.ToString();

            shotsHit.text = BackendFacade.Instance.inventoryManager.ShotsHit.ToString();

            shotsTaken.text = BackendFacade.Instance.inventoryManager.ShotsTaken.ToString();

            healthRefills.text = BackendFacade.Instance.inventoryManager.HealthRefills.ToString();

            weaponChanges.text = BackendFacade.Instance.inventoryManager.WeaponChanges.ToString();

            trapsActivated.text = BackendFacade.Instance.inventoryManager.TrapsActivated.ToString();

            trapsTriggered.text = BackendFacade.Instance.inventoryManager.TrapsTriggered.ToString();

            raceWins.text = BackendFacade.Instance.inventoryManager.RaceWins.ToString();

            targetShootingWins.text = BackendFacade.Instance.inventoryManager.TargetGameWins.ToString();

            rumbleWins.text = BackendFacade.Instance.inventoryManager.RumbleWins.ToString();
        }
    }
}
