// Stand-in for Unity's serializer: public fields and private fields marked [SerializeField] or
// [OdinSerialize], never properties; "$type" where a field holds an interface or a base class.
// One serializer serves JsonUtility, Object.Instantiate and the ES3 replacement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Sirenix.Serialization;

namespace UnityEngine
{
    internal static class UnitySerializer
    {
        private class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type _type)
            {
                List<MemberInfo> liMembers = new List<MemberInfo>();

                for (Type type = _type; type != null && type != typeof(object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Unlike Unity, the field's type is not checked for serializability, so
                        // dictionaries are written too.
                        if (!field.IsDefined(typeof(NonSerializedAttribute)) && (field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(OdinSerializeAttribute))))
                        {
                            liMembers.Add(field);
                        }
                    }
                }

                return liMembers;
            }

            protected override JsonProperty CreateProperty(MemberInfo _member, MemberSerialization _eMemberSerialization)
            {
                JsonProperty property = base.CreateProperty(_member, _eMemberSerialization);
                // Readonly fields become writable and are serialized, whereas Unity's serializer
                // skips readonly fields.
                property.Readable = true;
                property.Writable = true;

                return property;
            }
        }

        internal static readonly JsonSerializer s_serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Formatting = Formatting.Indented
        });

        internal static string strSerialize(object _value)
        {
            StringWriter writer = new StringWriter();
            s_serializer.Serialize(writer, _value);

            return writer.ToString();
        }

        internal static void Populate(string _strJson, object _target)
        {
            s_serializer.Populate(new JsonTextReader(new StringReader(_strJson)), _target);
        }

        internal static JToken ToToken(object _value)
        {
            return _value == null ? JValue.CreateNull() : JToken.FromObject(_value, s_serializer);
        }
    }
}
