/*
 * A property attribute that carries display names for array elements, given directly or taken from
 * an enum type's member names.
 */
using System;
using UnityEngine;

namespace Core.Attributes
{
    public class EnumNamedArrayAttribute : PropertyAttribute
    {
        public readonly string[] Names;
        public EnumNamedArrayAttribute(string[] names)
        {
            Names = names;
        }
        public EnumNamedArrayAttribute(Type enumType)
        {
            Names = Enum.GetNames(enumType);
        }
    }
}
