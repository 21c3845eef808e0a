/*
 * Counts target hits for one monkey in the shooting range and ends the round for every shooter
 * once one of them reaches 10. Start resets the shared gameOver flag, caches the Weapon and
 * enables the action controller only for bots or the locally owned view. EnemyKilled raises
 * playerKills and refreshes the score table through a coroutine. At 10 hits it sets gameOver and
 * calls ShowDeathScreen on every ShooterManager in the scene, and only the caller is marked as the
 * winner. ShowDeathScreen stops input and aiming on every monkey, but only the local human player
 * records the win and sees the result.
 */
using UnityEngine;

namespace Prototype
{
    public class ShooterManager : MinigamePlayer
    {
        public int playerKills = 0;
        /// <summary>
        /// Static, so all shooters share it: after the first player reaches 10, any later
        /// EnemyKilled returns at once and there can be no second winner.
        /// </summary>
        private static bool gameOver = false;

        #region UNITY LIFETIME

        void Start()
        {
            gameOver = false;
            myWeapon = GetComponent<Weapon>();

            SetupPlayer();

            GetComponent<ShooterActionController>().enabled = isBot || photonView.isMine;
        }

        #endregion

        #region Mensagem de kill

        // Enviada pelo TargetShootingManager.KillMessage quando o tiro deste macaco acerta um alvo
        void EnemyKilled()
        {
            if (gameOver)
            {
                return;
            }
            playerKills++;
            Debug.Log("[ShooterManager] " + playerName + " acertou um alvo: " + playerKills + " / 10");
            StartCoroutine(TargetShootingManager.Instance.UpdateScoreTable());

            if (playerKills >= 10)
            {
                gameOver = true;
                foreach (ShooterManager shooter in FindObjectsOfType<ShooterManager>())
                {
                    shooter.ShowDeathScreen(shooter == this);
                }
            }
        }

        #endregion

        // Lógica dos placards :)
        private void ShowDeathScreen(bool winner)
        {
            GetComponent<ShooterActionController>().enabled = false;
            if (animator)
            {
                animator.SetBool("Aiming", false);
                bodyAnimator.SetBool("Aiming", false);
            }

            if (isBot || !photonView.isMine)
            {
                return;
            }

            if (winner)
            {
                BackendFacade.Instance.inventoryManager.TargetGameWins++;
            }
            ShowMinigameResult(winner, TargetShootingManager.Instance.announcer, TargetShootingManager.Instance.victoryClip, TargetShootingManager.Instance.defeatClip);
        }
    }
}
