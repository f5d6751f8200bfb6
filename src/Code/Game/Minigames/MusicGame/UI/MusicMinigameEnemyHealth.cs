/*
 * Shows enemy health as the fill amount of a UI Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Code.Game.Minigames.MusicGame.UI
{
    public class MusicMinigameEnemyHealth : MonoBehaviour
    {
        [SerializeField] private Image health;

        /// <summary>
        /// Expects a fraction: 0.25 shows a quarter. Because fillAmount is clamped to the range 0
        /// to 1, a percentage such as 25 shows a full bar.
        /// </summary>
        public void SetEnemyHealth(float healthPercent)
        {
            health.fillAmount = healthPercent;
        }
    }
}
