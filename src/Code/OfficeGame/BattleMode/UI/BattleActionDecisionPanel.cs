/*
 * Panel that shows one button per battle action type and lets a caller await the player's choice.
 * SetEntityInfo rebuilds the buttons from a template. GetDecision starts a new pending choice,
 * which the next click completes with that button's action, or which the token cancels. Open and
 * Close only show or hide the panel's object and finish at once.
 */
using System.Collections.Generic;
using System.Threading;
using Code.Infrastructure.UI;
using Code.OfficeGame.BattleMode.Actions;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Code.OfficeGame.BattleMode.UI
{
    public class BattleActionDecisionPanel : UIPanel
    {
        [SerializeField] private Button buttonTemplate;
        [SerializeField] private Transform buttonsRoot;

        private readonly List<Button> _buttons = new();
        private UniTaskCompletionSource<BattleActionType> _decision;

        public void SetEntityInfo(BattleActionType[] battleActionTypes)
        {
            // Buttons from the previous call are destroyed first, so the panel only ever shows the
            // current set.
            foreach (var button in _buttons)
                Destroy(button.gameObject);
            _buttons.Clear();

            foreach (var actionType in battleActionTypes)
            {
                var button = Instantiate(buttonTemplate, buttonsRoot);
                button.name = actionType.ToString();
                button.GetComponentInChildren<TMP_Text>(true).SetText(actionType.ToString());
                // A click completes the pending choice with the type of the button clicked,
                // because each loop pass captures its own actionType. Clicks before any
                // GetDecision, or after the choice has completed, have no effect.
                button.onClick.AddListener(() => _decision?.TrySetResult(actionType));
                button.gameObject.SetActive(true);
                _buttons.Add(button);
            }
        }

        public async UniTask<BattleActionType> GetDecision(CancellationToken cts = default)
        {
            // Each call replaces the previous source, so a caller still waiting from an earlier
            // call is no longer completed by clicks.
            _decision = new UniTaskCompletionSource<BattleActionType>();
            // Cancelling the token cancels the pending choice, and the await then throws
            // OperationCanceledException; a token that is already cancelled does this at once. The
            // registration is disposed when the await ends.
            using (cts.Register(() => _decision.TrySetCanceled()))
                return await _decision.Task;
        }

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
