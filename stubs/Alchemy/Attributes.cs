// Stand-in for Alchemy (not Alchemy): inspector grouping attributes, which only the Unity editor reads.
using System;

namespace Alchemy.Inspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string tabName)
        {
            TabName = tabName;
        }

        public string TabName { get; }
    }
}
