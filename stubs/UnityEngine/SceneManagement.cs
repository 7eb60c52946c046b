// Stand-in for UnityEngine.SceneManagement: scenes load additively and finish on a later frame (UnityHost).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public class Scene
    {
        public string name { get; }

        internal readonly List<MonoBehaviour> m_liBehaviours = new List<MonoBehaviour>();

        internal Scene(string _strName)
        {
            name = _strName;
        }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        /// <summary>
        /// The mode is ignored, so Single also loads additively here, while Unity unloads other
        /// scenes.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return UnityHost.QueueSceneOperation(() => UnityHost.LoadScene(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnityHost.QueueSceneOperation(() => UnityHost.UnloadScene(sceneName));
        }
    }
}
