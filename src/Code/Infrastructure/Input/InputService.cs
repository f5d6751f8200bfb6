/*
 * An input service over an InputActionAsset parsed from the JSON text in the InputSettings config.
 * LoadConfigs must complete before any other member is used, since each of them reads the parsed
 * asset and throws while it is null. Maps and actions are found by position: the map value, and
 * then the action value, is converted to an int and used as an index, so enum order has to match
 * the asset's order.
 */
using System;
using Code.Infrastructure.Configs;
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;

namespace Code.Infrastructure.Input
{
    public class InputService : IInputService, IInputServiceInitializer
    {
        private readonly AssetReference _configReference;
        private InputActionAsset _actions;

        public InputService(IConfigLocator configLocator)
        {
            _configReference = configLocator.TryGetConfigAssetReference<InputSettings>();
        }

        public async UniTask LoadConfigs()
        {
            var settings = await Addressables.LoadAssetAsync<InputSettings>(_configReference).ToUniTask();
            // Builds a fresh asset from the text instead of using a shared asset object, so
            // enabling maps here affects only this service.
            _actions = InputActionAsset.FromJson(settings.InputActions.text);
        }

        /// <summary>
        /// For example, ActionMappings.UI is 4 and selects the fifth map. A value beyond the last
        /// map throws.
        /// </summary>
        public void EnableMap(ActionMappings map) => _actions.actionMaps[(int)map].Enable();

        public void DisableMap(ActionMappings map) => _actions.actionMaps[(int)map].Disable();

        /// <summary>
        /// Each call adds the callback again, so binding it twice runs it twice for every performed
        /// event.
        /// </summary>
        public void BindActionPerformed<TMap, TAction>(TMap map, TAction action, Action<InputAction.CallbackContext> callback)
            where TMap : IConvertible where TAction : IConvertible => GetAction(map, action).performed += callback;

        public void UnbindActionPerformed<TMap, TAction>(TMap map, TAction action, Action<InputAction.CallbackContext> callback)
            where TMap : IConvertible where TAction : IConvertible => GetAction(map, action).performed -= callback;

        public void BindActionCancelled<TMap, TAction>(TMap map, TAction action, Action<InputAction.CallbackContext> callback)
            where TMap : IConvertible where TAction : IConvertible => GetAction(map, action).canceled += callback;

        public void UnbindActionCancelled<TMap, TAction>(TMap map, TAction action, Action<InputAction.CallbackContext> callback)
            where TMap : IConvertible where TAction : IConvertible => GetAction(map, action).canceled -= callback;

        private InputAction GetAction<TMap, TAction>(TMap map, TAction action)
            where TMap : IConvertible where TAction : IConvertible
        {
            // For example, map BattleMode (2) with action 1 reads the second action of the third
            // map.
            return _actions.actionMaps[Convert.ToInt32(map)].actions[Convert.ToInt32(action)];
        }
    }
}
