/*
 * An application-level state machine that registers three states, Testing, BattleState and
 * MusicMinigame, all built on the same shared context.
 */
using Code.Game.Minigames.MusicGame;
using Code.Game.OfficeGame.GameStates;
using Code.Game.TestingLevel;
using Code.Infrastructure.StateMachine;

namespace Code.Infrastructure.App
{
    public class AppStateMachine : AbstractStateMachine<AppStates, AppStateMachineContext>
    {
        public AppStateMachine(AppStateMachineContext context) : base(context)
        {
            States[AppStates.Testing] = new TestingState(context);
            States[AppStates.BattleState] = new BattleState(context);
            States[AppStates.MusicMinigame] = new MusicMinigameState(context);
        }
    }
}
