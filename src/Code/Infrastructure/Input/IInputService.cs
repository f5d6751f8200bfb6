/*
 * Input contract for game code: it turns whole action maps on and off and adds or removes
 * performed and cancelled callbacks on single actions. Map and action may be any IConvertible;
 * InputService converts each to an integer that picks the map, and then the action inside that
 * map, by position. Removing a callback takes the same delegate instance that was added.
 */
using System;
using UnityEngine.InputSystem;

namespace Code.Infrastructure.Input
{
    public interface IInputService
    {
        void EnableMap(ActionMappings map);
        void DisableMap(ActionMappings map);

        void BindActionPerformed<TMap, TAction>(TMap map, TAction action, Action<InputAction.CallbackContext> callback)
            where TMap : IConvertible where TAction : IConvertible;

        void UnbindActionPerformed<TMap, TAction>(TMap map, TAction action, Action<InputAction.CallbackContext> callback)
            where TMap : IConvertible where TAction : IConvertible;

        void BindActionCancelled<TMap, TAction>(TMap map, TAction action, Action<InputAction.CallbackContext> callback)
            where TMap : IConvertible where TAction : IConvertible;

        void UnbindActionCancelled<TMap, TAction>(TMap map, TAction action, Action<InputAction.CallbackContext> callback)
            where TMap : IConvertible where TAction : IConvertible;
    }
}
