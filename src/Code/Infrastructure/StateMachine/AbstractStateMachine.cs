/*
 * Runs an async state machine over states that subclasses register in States, keyed by enum value.
 * SwitchState exits the current state, enters the next one and only then records it. A one-slot
 * semaphore makes overlapping switch requests wait their turn. NextState holds the target only
 * while a switch is in progress.
 */
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Code.Infrastructure.StateMachine
{
    public class AbstractStateMachine<TStateEnum, TStateMachineContext> 
        where  TStateMachineContext : new()
    {
        public TStateEnum CurrentState { get; protected set; }
        public TStateEnum NextState { get; protected set; } 
        public BaseState<TStateEnum, TStateMachineContext> CurrentBaseState { get; private set; }
        protected TStateMachineContext StateMachineContext { get; }

        private BaseState<TStateEnum, TStateMachineContext> _previousBaseState;

        protected Dictionary<TStateEnum, BaseState<TStateEnum, TStateMachineContext>> States = new();
        protected Dictionary<TStateEnum, System.Type> StatesTypes = new();

        
        private readonly SemaphoreSlim _stateLock = new SemaphoreSlim(1, 1);
        
        protected AbstractStateMachine(TStateMachineContext stateMachineContext)
        {
            StateMachineContext = stateMachineContext;
        }

        public async UniTask SwitchState(TStateEnum nextState)
        {
            // The lock is not reentrant, so a state that awaits SwitchState from its own
            // EnterState or ExitState waits forever.
            await _stateLock.WaitAsync();
            try
            {
                NextState = nextState;

                if (CurrentBaseState != null)
                    await CurrentBaseState.ExitState();

                // A key that was never registered throws here after the old state has already
                // exited, and CurrentState stays unchanged.
                var newState = States[nextState];
                await newState.EnterState();
                
                Debug.Log($"Switched from {CurrentState} to {nextState}");
                CurrentBaseState = newState;
                CurrentState = nextState;
                NextState = default;
            }
            finally
            {
                _stateLock.Release();
            }
        }
    }
}
