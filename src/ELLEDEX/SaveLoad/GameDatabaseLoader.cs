/*
 * Maps each configured database type to a scene that holds its GameDatabaseInitializer, loads and
 * unloads those scenes on request, and hands callers the initialized database. Loading a type
 * whose initializer is not yet registered starts the scene load and queues the caller's callback.
 * When the scene's initializer raises its static loaded event, OnDatabaseInitialized stores it and
 * runs the queued callbacks. A registered initializer is what marks a database as loaded, so
 * unloading clears it before the scene is released. All lookup state is static and is built in
 * Awake, which LoadDatabase and the unload methods need to have run first.
 */
using ELLEDEX.Database;
using ELLEDEX.SceneManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.SaveLoad
{
    public class GameDatabaseLoader : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry pairing a database type with the scene that contains its initializer;
        /// the initializer reference is filled at runtime and stays null while the database is not
        /// loaded.
        /// </summary>
        [Serializable]
        private class RuntimeDatabaseData
        {
            [SerializeField]
            private AssetReferenceSceneAsset m_scene;
            internal AssetReferenceSceneAsset Scene { get { return m_scene; } }

            [SerializeField]
            private ScriptableObjectDatabaseType m_eDatabaseType;
            internal ScriptableObjectDatabaseType eDatabaseType { get { return m_eDatabaseType; } }

            [NonSerialized]
            internal GameDatabaseInitializer m_databaseInitializer;
            internal ScriptableObjectDatabase DatabaseSO { get { return m_databaseInitializer?.DatabaseSO; } }
        }

        public delegate void DatabaseLoadedEvent(ScriptableObjectDatabase _databaseSO);

        [SerializeField]
        private RuntimeDatabaseData[] m_arDatabases = null;

        /// <summary>
        /// Types skipped by UnloadAllDatabases and UnloadAllDatabasesExcept, so their scenes stay
        /// loaded across those calls.
        /// </summary>
        [SerializeField]
        private static ScriptableObjectDatabaseType[] s_ePersistentDatabases = new ScriptableObjectDatabaseType[]
        {
            ScriptableObjectDatabaseType.AppSettings
        };

        private static Dictionary<ScriptableObjectDatabaseType, RuntimeDatabaseData> s_dictDatabaseMap;
        /// <summary>
        /// Per type, the combined callbacks of callers waiting for a load that has not yet reported
        /// back.
        /// </summary>
        private static Dictionary<ScriptableObjectDatabaseType, DatabaseLoadedEvent> s_dictPendingLoadingOperationCallbacks;

        private void Awake()
        {
            GameDatabaseInitializer.OnDatabaseInitializerLoaded += OnDatabaseInitialized;
            // Rebuilding the maps discards any callbacks still pending from an earlier instance.
            InitializeDatabaseMap();
        }

        private void InitializeDatabaseMap()
        {
            s_dictDatabaseMap                 = new Dictionary<ScriptableObjectDatabaseType, RuntimeDatabaseData>();
            s_dictPendingLoadingOperationCallbacks = new Dictionary<ScriptableObjectDatabaseType, DatabaseLoadedEvent>();

            for (int i = 0; i < m_arDatabases.Length; i++)
            {
                // Indexer assignment means a type listed twice keeps the later entry.
                s_dictDatabaseMap[m_arDatabases[i].eDatabaseType] = m_arDatabases[i];
            }
        }

        public static ScriptableObjectDatabase GetLoadedDatabase(ScriptableObjectDatabaseType _eDatabase)
        {
            // Returns null before Awake has run, for unconfigured types, and for types whose
            // initializer has not registered yet.
            if (s_dictDatabaseMap == null) { return null; }

            s_dictDatabaseMap.TryGetValue(_eDatabase, out RuntimeDatabaseData databaseData);
            
            return databaseData?.DatabaseSO;
        }

        public static void LoadDatabase(ScriptableObjectDatabaseType _eDatabase, DatabaseLoadedEvent _loadedCallback = null)
        {
            if (s_dictDatabaseMap.TryGetValue(_eDatabase, out RuntimeDatabaseData databaseData))
            {
                // No registered initializer means not loaded; requests made before the first load
                // reports back also take this branch.
                if (databaseData.m_databaseInitializer == null)
                {
                    //Content is not loaded. Begin loading
                    UnitySceneManager.LoadScene(databaseData.Scene);

                    if (_loadedCallback != null)
                    {
                        if (s_dictPendingLoadingOperationCallbacks.TryGetValue(_eDatabase, out DatabaseLoadedEvent loadedCallback))
                        {
                            // Delegate combination keeps every waiting caller, and they run in
                            // request order when the database arrives.
                            s_dictPendingLoadingOperationCallbacks[_eDatabase] = loadedCallback += _loadedCallback;
                        }
                        else
                        {
                            s_dictPendingLoadingOperationCallbacks[_eDatabase] = _loadedCallback;
                        }
                    }
                }
                else
                {
                    // Already loaded: the callback runs synchronously, before LoadDatabase
                    // returns.
                    if (_loadedCallback != null)
                    {
                        _loadedCallback.Invoke(databaseData.DatabaseSO);
                    }
                }
            }
        }

        /// <summary>
        /// Matches by the type stored on the initializer's own database asset, so that type must
        /// equal the eDatabaseType of the entry configured for its scene.
        /// </summary>
        private static void OnDatabaseInitialized(GameDatabaseInitializer _databaseInitializer)
        {
            if (s_dictDatabaseMap.TryGetValue(_databaseInitializer.DatabaseSO.eDatabaseType, out RuntimeDatabaseData databaseData))
            {
                databaseData.m_databaseInitializer = _databaseInitializer;
            }

            if (s_dictPendingLoadingOperationCallbacks.TryGetValue(_databaseInitializer.DatabaseSO.eDatabaseType, out DatabaseLoadedEvent callback))
            {
                if (callback != null)
                {
                    // The entry is removed before invoking, so each queued callback runs once, and
                    // a callback that calls LoadDatabase again finds the initializer set and is
                    // answered directly.
                    s_dictPendingLoadingOperationCallbacks.Remove(_databaseInitializer.DatabaseSO.eDatabaseType);
                    callback.Invoke(_databaseInitializer.DatabaseSO);
                }
            }
        }

        /// <summary>
        /// Unloads all of the databases except for the ones sent in. This will also not unload persistent databases.
        /// </summary>
        /// <param name="_callback">Callback when operations are finished.</param>
        /// <param name="_arExcludedDatabases">Array of databases that need to stay persistent are sent in.</param>
        public static void UnloadAllDatabasesExcept(UnitySceneManager.SceneOperationFinishedEvent _callback, params ScriptableObjectDatabaseType[] _arExcludedDatabases)
        {
            // Subscribed before the unloads start so the finished event from these scene
            // operations reaches the caller.
            UnitySceneManager.OnSceneOperationsFinished += _callback;
            foreach (KeyValuePair<ScriptableObjectDatabaseType, RuntimeDatabaseData> databaseMap in s_dictDatabaseMap)
            {
                if (Array.Exists(_arExcludedDatabases, delegate (ScriptableObjectDatabaseType element) { return element == databaseMap.Key; }) 
                    || s_ePersistentDatabases.Contains(databaseMap.Key))
                {
                    continue;
                }
                // UnloadDatabase changes a field of the entry, not the dictionary, so the
                // enumeration continues normally.
                UnloadDatabase(databaseMap.Key);
            }
        }

        /// <summary>
        /// Unloads all of the databases except for persistent databases.
        /// </summary>
        /// <param name="_callback">Callback when operations are finished.</param>
        public static void UnloadAllDatabases(UnitySceneManager.SceneOperationFinishedEvent _callback = null)
        {
            if (_callback != null)
            {
                UnitySceneManager.OnSceneOperationsFinished += _callback;
            }

            foreach (KeyValuePair<ScriptableObjectDatabaseType, RuntimeDatabaseData> databaseMap in s_dictDatabaseMap)
            {
                if (s_ePersistentDatabases.Contains(databaseMap.Key))
                {
                    continue;
                }
                UnloadDatabase (databaseMap.Key);
            }
        }

        /// <summary>
        /// Same unloads as UnloadedDatabases, but without subscribing a finished callback.
        /// </summary>
        public static void UnloadDatabases(params ScriptableObjectDatabaseType[] _arDatabases)
        {
            for (int i = 0; i < _arDatabases.Length; i++)
            {
                UnloadDatabase(_arDatabases[i]);
            }
        }

        public static void UnloadedDatabases(UnitySceneManager.SceneOperationFinishedEvent _callback, params ScriptableObjectDatabaseType[] _arDatabases)
        {
            UnitySceneManager.OnSceneOperationsFinished += _callback;

            for (int i = 0; i < _arDatabases.Length; i++)
            {
                UnloadDatabase(_arDatabases[i]);
            }
        }

        public static void UnloadDatabase(ScriptableObjectDatabaseType _eDatabase)
        {
            // Types not in the map or not loaded are ignored, so repeated calls request at most
            // one scene unload per load.
            if (s_dictDatabaseMap.TryGetValue(_eDatabase, out RuntimeDatabaseData databaseData) && databaseData.m_databaseInitializer != null)
            {
                //If the database content is loaded then unload
                databaseData.m_databaseInitializer = null;
                // Clearing the initializer first makes GetLoadedDatabase return null at once and
                // lets a later LoadDatabase start a fresh scene load.
                UnitySceneManager.UnloadScene(databaseData.Scene);
            }
        }
    }
}
