/*
 * Shows the current combo as text such as "x5" and shakes the text's scale each time the combo is
 * set.
 */
using LitMotion;
using LitMotion.Extensions;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace Code.Game.Minigames.MusicGame.UI
{
    public class MusicMinigameComboText : MonoBehaviour
    {
        [SerializeField] private TMP_Text comboText;
        [SerializeField] private float shakeStrength;
        [SerializeField] private float shakeDuration;

        /// <summary>
        /// The shake starts from scale 1 and runs by itself; the text is set at once without
        /// waiting for the shake to finish.
        /// </summary>
        public async UniTaskVoid SetComboText(int combo)
        {
            LMotion.Shake
                .Create(1f, shakeStrength, shakeDuration)
                .BindToLocalScaleXYZ(comboText.transform);
            comboText.SetText($"x{combo}");
        }
    }
}
