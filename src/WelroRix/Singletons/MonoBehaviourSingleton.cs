/*
 * Keeps one static Instance per subclass; CreateInstance sets it, and OnDestroy clears it only
 * when the destroyed object is the current one.
 */
using UnityEngine;

namespace WelroRix.Singletons
{
    public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
    {
        public static T Instance { get; private set; }

        protected void CreateInstance()
        {
            Instance = (T)this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
