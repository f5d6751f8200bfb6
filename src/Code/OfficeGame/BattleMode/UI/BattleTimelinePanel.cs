/*
 * Battle HUD panel with two labels. One shows the current frame, as "Frame 12" for frame 12. The
 * other shows the previous action's text after "Previous: ". Open and Close only show or hide the
 * panel's object and finish at once.
 */
using System.Threading;
using Code.Infrastructure.UI;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace Code.OfficeGame.BattleMode.UI
{
    public class BattleTimelinePanel : UIPanel
    {
        [SerializeField] private TMP_Text frameText;
        [SerializeField] private TMP_Text previousActionText;

        public void OnFrameTick(int frame) => frameText.SetText($"Frame {frame}");

        public void SetPreviousActionText(string actionText) => previousActionText.SetText($"Previous: {actionText}");

        public override UniTask Open(CancellationToken cts = default)
        {
            gameObject.SetActive(true);
            return UniTask.CompletedTask;
        }

        public override UniTask Close(CancellationToken cts = default)
        {
            gameObject.SetActive(false);
            return UniTask.CompletedTask;
        }
    }
}
