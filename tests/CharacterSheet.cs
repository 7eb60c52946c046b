using System;
using ELLEDEX.SaveLoad;
using UnityEngine;

/// <summary>
/// The caller's own ScriptableObject for the generic save calls; it counts the serialization callbacks.
/// </summary>
public class CharacterSheet : ScriptableObject, ICustomSerializationCallbackReceiver
{
    public string m_strName;
    public int m_iLevel;

    [NonSerialized]
    public int m_iBeforeSerializeCalls;
    [NonSerialized]
    public int m_iAfterDeserializeCalls;

    public static CharacterSheet Create(string _strName, int _iLevel)
    {
        CharacterSheet sheet = CreateInstance<CharacterSheet>();
        sheet.m_strName = _strName;
        sheet.m_iLevel = _iLevel;

        return sheet;
    }

    public void OnBeforeCustomSerialize()
    {
        m_iBeforeSerializeCalls++;
    }

    public void OnAfterCustomDeserialize()
    {
        m_iAfterDeserializeCalls++;
    }
}
