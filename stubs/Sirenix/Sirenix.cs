// Stand-in for Odin Inspector and Serializer (Sirenix): the base class and the attribute the project
// uses. Fields marked [OdinSerialize] go through the engine stand-in's serializer.
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedScriptableObject : ScriptableObject
    {
    }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute
    {
    }
}
