// Stand-in only, not Unity's API: what the Unity player does around the project's code. It holds
// what each scene file would (a builder per scene name), loads the first scene, runs one frame at a
// time (scene operations, Awake, Start, Update, coroutines) and resets everything for tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class UnityHost
    {
        private static readonly Dictionary<string, Action> s_dictSceneBuilders = new Dictionary<string, Action>();
        private static readonly List<Scene> s_liScenes = new List<Scene>();
        private static readonly List<Action> s_liSceneOperations = new List<Action>();
        private static readonly List<MonoBehaviour> s_liAwaitingAwake = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> s_hashStarted = new HashSet<MonoBehaviour>();
        private static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> s_liCoroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
        private static Scene s_sceneBuilding;

        /// <summary>
        /// The builder creates the scene's objects and gives them their serialized values, as the scene file would.
        /// </summary>
        public static void RegisterScene(string _strSceneName, Action _builder)
        {
            s_dictSceneBuilders[_strSceneName] = _builder;
        }

        /// <summary>
        /// The scene the player opens at launch, loaded at once.
        /// </summary>
        public static void LoadFirstScene(string _strSceneName)
        {
            LoadScene(_strSceneName);
        }

        /// <summary>
        /// Runs one frame; false once a quit went through.
        /// </summary>
        public static bool bRunFrame()
        {
            KeyValuePair<MonoBehaviour, IEnumerator>[] arCoroutines = s_liCoroutines.ToArray();

            RunSceneOperations();
            SendAwake();

            foreach (MonoBehaviour behaviour in arGetBehaviours())
            {
                if (s_hashStarted.Add(behaviour))
                {
                    SendMessage(behaviour, "Start");
                }
            }

            foreach (MonoBehaviour behaviour in arGetBehaviours())
            {
                if (s_hashStarted.Contains(behaviour))
                {
                    SendMessage(behaviour, "Update");
                }
            }

            foreach (KeyValuePair<MonoBehaviour, IEnumerator> coroutine in arCoroutines)
            {
                if (s_liCoroutines.Contains(coroutine) && !coroutine.Value.MoveNext())
                {
                    s_liCoroutines.Remove(coroutine);
                }
            }

            return !Application.s_bQuitting;
        }

        /// <summary>
        /// Finishes the scene operations already asked for, then unloads every scene (OnDestroy) and
        /// forgets queued work, the quit state and the ES3 cache.
        /// </summary>
        public static void Reset()
        {
            while (s_liSceneOperations.Count > 0)
            {
                RunSceneOperations();
            }

            foreach (Scene scene in s_liScenes.ToArray())
            {
                UnloadScene(scene);
            }

            s_liAwaitingAwake.Clear();
            s_liCoroutines.Clear();
            s_hashStarted.Clear();
            Application.Reset();
            ES3.ClearCache();
        }

        internal static Scene sceneGetBuilding()
        {
            return s_sceneBuilding ?? s_liScenes[0];
        }

        internal static void AddBehaviour(MonoBehaviour _behaviour)
        {
            _behaviour.gameObject.scene.m_liBehaviours.Add(_behaviour);
            s_liAwaitingAwake.Add(_behaviour);
        }

        internal static void StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            if (_routine.MoveNext())
            {
                s_liCoroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(_owner, _routine));
            }
        }

        internal static AsyncOperation QueueSceneOperation(Action _operation)
        {
            AsyncOperation asyncOperation = new AsyncOperation();

            s_liSceneOperations.Add(() =>
            {
                _operation();
                asyncOperation.Complete();
            });

            return asyncOperation;
        }

        internal static void LoadScene(string _strSceneName)
        {
            Scene scene = new Scene(_strSceneName);
            s_liScenes.Add(scene);

            s_sceneBuilding = scene;
            s_dictSceneBuilders[_strSceneName]();
            s_sceneBuilding = null;

            SendAwake();
        }

        internal static void UnloadScene(string _strSceneName)
        {
            Scene scene = s_liScenes.FirstOrDefault(loadedScene => loadedScene.name == _strSceneName);

            if (scene != null)
            {
                UnloadScene(scene);
            }
        }

        private static void UnloadScene(Scene _scene)
        {
            s_liScenes.Remove(_scene);
            s_liCoroutines.RemoveAll(coroutine => coroutine.Key.gameObject.scene == _scene);

            foreach (MonoBehaviour behaviour in _scene.m_liBehaviours)
            {
                s_hashStarted.Remove(behaviour);
                SendMessage(behaviour, "OnDestroy");
            }
        }

        private static void RunSceneOperations()
        {
            Action[] arSceneOperations = s_liSceneOperations.ToArray();
            s_liSceneOperations.Clear();

            foreach (Action sceneOperation in arSceneOperations)
            {
                sceneOperation();
            }
        }

        private static MonoBehaviour[] arGetBehaviours()
        {
            return s_liScenes.SelectMany(scene => scene.m_liBehaviours).ToArray();
        }

        private static void SendAwake()
        {
            MonoBehaviour[] arBehaviours = s_liAwaitingAwake.ToArray();
            s_liAwaitingAwake.Clear();

            foreach (MonoBehaviour behaviour in arBehaviours)
            {
                SendMessage(behaviour, "Awake");
            }
        }

        /// <summary>
        /// Calls the message method however it is declared, as Unity does; an exception is logged and the frame goes on.
        /// </summary>
        private static void SendMessage(MonoBehaviour _behaviour, string _strMessage)
        {
            for (Type type = _behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(_strMessage, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);

                if (method != null)
                {
                    try
                    {
                        method.Invoke(_behaviour, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }

                    return;
                }
            }
        }
    }
}
