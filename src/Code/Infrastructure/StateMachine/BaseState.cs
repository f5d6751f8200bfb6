/*
 * Base for one state of AbstractStateMachine: it holds the shared context and reports its enum
 * key, and its enter and exit hooks finish at once unless overridden.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.StateMachine
{
    public abstract class BaseState<TEnum, TStateMachineContext>
    {
        protected TStateMachineContext Context { get; }

        protected BaseState(TStateMachineContext context)
        {
            Context = context;
        }
        
        public abstract TEnum MyState { get; }

        public virtual UniTask EnterState() => UniTask.CompletedTask;
        public virtual UniTask ExitState() => UniTask.CompletedTask;
    }
}
