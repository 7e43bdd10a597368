/*
 * Defines a Unity property attribute that only stores the class name passed to its constructor.
 */
using UnityEngine;

namespace IxbeLor.Core.Attributes
{
    public class HideInDerivedClassAttribute : PropertyAttribute
    {
        public string ClassName { get; }

        public HideInDerivedClassAttribute(string className)
        {
            ClassName = className;
        }
    }
}
