// Stand-in for Unity Visual Scripting (not Visual Scripting): the attribute and component helper that the game uses.
using System;
using UnityEngine;

namespace Unity.VisualScripting
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
    public sealed class DoNotSerializeAttribute : Attribute
    {
    }

    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this UnityEngine.Object uo) where T : Component => uo switch
        {
            GameObject gameObject => gameObject.AddComponent<T>(),
            Component component => component.gameObject.AddComponent<T>(),
            _ => throw new NotSupportedException()
        };
    }
}
