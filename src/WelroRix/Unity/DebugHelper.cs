/*
 * Sends messages to Debug.Log, optionally prefixed with the LogPrefix name in brackets, as in
 * "[SaveLoad] message".
 */
using UnityEngine;

namespace WelroRix.Unity
{
    public enum LogPrefix
    {
        SaveLoad,
        SaveLoadManager
    }

    public static class DebugHelper
    {
        public static void Log(string _strMessage)
        {
            Debug.Log(_strMessage);
        }

        public static void Log(string _strMessage, LogPrefix _eLogPrefix)
        {
            Debug.Log($"[{_eLogPrefix}] {_strMessage}");
        }
    }
}
