/*
 * UI panel for the music minigame. It gives other code access to its beat lines, health displays,
 * combo text and beat line zone. It opens and closes by fading its CanvasGroup and scaling itself
 * over leadTime seconds.
 */
using System.Threading;
using Code.Infrastructure.UI;
using Cysharp.Threading.Tasks;
using Alchemy.Inspector;
using LitMotion;
using LitMotion.Extensions;
using UnityEngine;
using UnityEngine.InputSystem.Utilities;

namespace Code.Game.Minigames.MusicGame.UI
{
    public class MusicMinigamePanel : UIPanel
    {
        [TabGroup("OpenClose")]
        [SerializeField] private CanvasGroup canvasGroup;
        [TabGroup("OpenClose")]
        [SerializeField] private float leadTime;
        [TabGroup("OpenClose")]
        [SerializeField] private float starterScale;

        [TabGroup("SubElements")]
        [SerializeField] private BeatLine[] beatLines;
        [TabGroup("SubElements")]
        [SerializeField] private MusicMinigamePlayerHealth playerHealth;
        [TabGroup("SubElements")]
        [SerializeField] private MusicMinigameEnemyHealth enemyHealth;
        [TabGroup("SubElements")]
        [SerializeField] private MusicMinigameComboText comboText;
        [TabGroup("SubElements")]
        [SerializeField] private RectTransform beatLineZone;

        /// <summary>
        /// This is set in Awake from the serialized array and holds its default value before Awake
        /// runs.
        /// </summary>
        public ReadOnlyArray<BeatLine> BeatLines { get; private set; }
        public MusicMinigamePlayerHealth PlayerHealth => playerHealth;
        public MusicMinigameEnemyHealth EnemyHealth => enemyHealth;
        public MusicMinigameComboText MusicMinigameComboText => comboText;
        public RectTransform BeatLineZone => beatLineZone;
        

        private void Awake()
        {
            BeatLines = beatLines;
        }

        public override async UniTask Open(CancellationToken cts = default)
        {
            // Alpha goes from 0 to 1 while scale goes from starterScale to 1 with InBounce easing,
            // both over leadTime. For example, with starterScale 0.5 and leadTime 0.3 the panel
            // grows from half size to full in 0.3 s. The await ends when both motions finish or
            // cts cancels them.
            var canvasGroupMotion = LMotion
                .Create(0, 1, leadTime)
                .BindToAlpha(canvasGroup);
                var scale = LMotion.Create(starterScale, 1, leadTime).WithEase(Ease.InBounce).BindToLocalScaleXYZ(transform);

                await  UniTask.WhenAll(canvasGroupMotion.ToUniTask(cts), scale.ToUniTask(cts)); 
        }

        public override async UniTask Close(CancellationToken cts = default)
        {
            var canvasGroupMotion = LMotion
                .Create(1, 0, leadTime)
                .BindToAlpha(canvasGroup);
            // This mirrors Open, so the panel ends at alpha 0 and at starterScale.
            var scale = LMotion.Create(1, starterScale, leadTime).WithEase(Ease.InBounce).BindToLocalScaleXYZ(transform);

            await  UniTask.WhenAll(canvasGroupMotion.ToUniTask(cts), scale.ToUniTask(cts));
        }
    }
}
