// Stand-in for Alchemy (not Alchemy): its serialization attributes. Alchemy's generator stores such fields
// (dictionaries among them) in Unity's data; here the asset store and Instantiate read them directly.
using System;

namespace Alchemy.Serialization
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AlchemySerializeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AlchemySerializeFieldAttribute : Attribute
    {
    }
}
