/*
 * Starts additive scene loads and unloads by name and counts how many are in flight. When the
 * count falls back to zero, the finished event fires once and its subscribers are dropped, so
 * callers subscribe again for each batch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ELLEDEX.SceneManagement
{
    public static class UnitySceneManager
    {
        public delegate void SceneOperationFinishedEvent();

        /// <summary>
        /// Raised once every pending scene operation has finished, then cleared.
        /// </summary>
        public static event SceneOperationFinishedEvent OnSceneOperationsFinished;

        /// <summary>
        /// Incremented for each started operation and decremented on each completion, so after two
        /// loads the event waits for both.
        /// </summary>
        private static int s_iPendingSceneOperations;

        private static List<Scene> s_liPersistentScenes = new List<Scene>();

        public static void LoadScene(AssetReferenceSceneAsset _sceneAsset)
        {
            StartSceneOperation(SceneManager.LoadSceneAsync(_sceneAsset.strSceneName, LoadSceneMode.Additive));
        }

        public static void UnloadScene(AssetReferenceSceneAsset _sceneAsset)
        {
            StartSceneOperation(SceneManager.UnloadSceneAsync(_sceneAsset.strSceneName));
        }

        public static void AddPersistentScene(Scene _scene)
        {
            s_liPersistentScenes.Add(_scene);
        }

        private static void StartSceneOperation(AsyncOperation _operation)
        {
            s_iPendingSceneOperations++;
            _operation.completed += OnSceneOperationCompleted;
        }

        private static void OnSceneOperationCompleted(AsyncOperation _operation)
        {
            s_iPendingSceneOperations--;

            if (s_iPendingSceneOperations > 0)
                return;

            SceneOperationFinishedEvent finishedEvent = OnSceneOperationsFinished;
            // Cleared before the handlers are invoked, so a handler that starts a new batch and
            // subscribes again is kept for that batch rather than called now.
            OnSceneOperationsFinished = null;
            finishedEvent?.Invoke();
        }
    }
}
