/*
 * A marker attribute that carries no data and may be placed only on enums.
 */
using System;

namespace Code.Infrastructure.Generators
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class AudioMixerEnumAttribute : Attribute
    {
    }
}
