// Stand-in for Odin Inspector and Serializer (Sirenix): the base class and the attributes the project
// uses. Fields marked [OdinSerialize] go through the engine stand-in's serializer; no inspector runs
// here, so [OnValueChanged] only marks the field.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedScriptableObject : ScriptableObject
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OnValueChangedAttribute : Attribute
    {
        public OnValueChangedAttribute(string _strAction)
        {
        }
    }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute
    {
    }
}
