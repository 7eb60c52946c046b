// Stand-in for the Unity engine's runtime API (UnityEngine.dll): only the members this project calls.
// No engine runs here; UnityHost (stand-in only) plays the player loop and the scene files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// A separate copy of the serialized fields, made through the same serializer as the scene data.
        /// </summary>
        public static T Instantiate<T>(T _original) where T : Object
        {
            T copy = (T)Activator.CreateInstance(_original.GetType(), true);

            UnitySerializer.Populate(UnitySerializer.strSerialize(_original), copy);

            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public class MonoBehaviour : Object
    {
        public GameObject gameObject { get; internal set; }

        public void StartCoroutine(IEnumerator _routine)
        {
            UnityHost.StartCoroutine(this, _routine);
        }
    }

    public class GameObject : Object
    {
        public Scene scene { get; }

        private readonly List<MonoBehaviour> m_liComponents = new List<MonoBehaviour>();

        /// <summary>
        /// The name only tells the scene's objects apart for a reader; nothing looks it up.
        /// </summary>
        public GameObject(string _strName)
        {
            // The name is ignored here, unlike Unity, which keeps it as the object's name.
            scene = UnityHost.sceneGetBuilding();
        }

        public T AddComponent<T>() where T : MonoBehaviour
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            m_liComponents.Add(component);

            // Awake is only queued here, sent after the scene load or in the next frame, unlike
            // Unity, which calls it within AddComponent on an active object.
            UnityHost.AddBehaviour(component);

            return component;
        }

        public T[] GetComponents<T>()
        {
            return m_liComponents.OfType<T>().ToArray();
        }
    }

    public static class Application
    {
        public static string version { get; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0";

        /// <summary>
        /// Settable here, defaulting to the working directory; in Unity it is read-only.
        /// </summary>
        public static string persistentDataPath { get; set; } = Environment.CurrentDirectory;

        /// <summary>
        /// A handler returning false cancels that quit.
        /// </summary>
        public static event Func<bool> wantsToQuit;

        internal static bool s_bQuitting;

        public static void Quit()
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                        return;
                }
            }

            s_bQuitting = true;
        }

        internal static void Reset()
        {
            wantsToQuit = null;
            s_bQuitting = false;
        }
    }

    public static class Debug
    {
        public static void Log(object _message)
        {
            Console.WriteLine(_message);
        }

        public static void LogError(object _message)
        {
            Console.Error.WriteLine("Error: " + _message);
        }

        public static void LogException(Exception _exception)
        {
            Console.Error.WriteLine("Exception: " + _exception);
        }
    }

    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            UnitySerializer.Populate(json, objectToOverwrite);
        }
    }

    public class AsyncOperation
    {
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            completed?.Invoke(this);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
    }
}
