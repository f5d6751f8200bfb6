/*
 * Tags a state class with its state-key enum type and context type. ManualInherit is the only
 * settable property and defaults to false.
 */
using System;

namespace Code.Infrastructure.Generators
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StateAttribute : Attribute
    {
        public Type EnumType { get; }
        public Type ContextType { get; }
        public bool ManualInherit { get; set; }

        public StateAttribute(Type enumType, Type contextType)
        {
            EnumType = enumType;
            ContextType = contextType;
        }
    }
}
