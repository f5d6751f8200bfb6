/*
 * Input config asset holding the JSON text of an input actions asset, which InputService parses
 * when it loads.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.Infrastructure.Input
{
    [Config("Configs/Input")]
    [CreateAssetMenu(fileName = nameof(InputSettings), menuName = "Configs/Input")]
    public class InputSettings : ScriptableObject
    {
        public TextAsset InputActions;
    }
}
