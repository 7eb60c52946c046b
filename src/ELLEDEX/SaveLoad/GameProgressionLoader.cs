/*
 * Drives the start-up sequence: it requests the app settings and item databases, waits until every
 * request has called back, then asks SaveLoadManager to load progression for the game's character.
 * When that load finishes, it raises the stat-tracking event and sets a flag that Update picks up.
 * Update then raises OnProgressionLoaded once and marks progression as loaded. Listeners added
 * after that point are called immediately.
 */
using WelroRix.Singletons;
using ELLEDEX.Database;
using System;
using UnityEngine;

namespace ELLEDEX.SaveLoad
{
    public class GameProgressionLoader : MonoBehaviour
    {
        public delegate void StatTrackingInitializeEvent();
        public static event StatTrackingInitializeEvent OnStartStatTrackingInitialization;

        public static event Action OnProgressionLoaded;
        public static bool bProgressionLoaded { get; private set; }

        /// <summary>
        /// Count of database requests not yet answered; progression loading starts when it returns
        /// to zero.
        /// </summary>
        private static int s_iDatabasesLoading;
        private static bool s_bFinishProgressionLoading = false;

        private void Awake()
        {
            LoadDatabases();
        }

        private void Update()
        {
            // Defers the loaded event to this component's Update instead of raising it inside the
            // save-load callback.
            if (s_bFinishProgressionLoading)
            {
                s_bFinishProgressionLoading = false;

                FinishProgressionLoading();
            }
        }

        private void LoadDatabases()
        {
            if (GameDatabaseLoader.GetLoadedDatabase(ScriptableObjectDatabaseType.AppSettings) == null)
            {
                LoadDatabase(ScriptableObjectDatabaseType.AppSettings);
            }

            // Requested last: an Item database that is already loaded calls back at once, after
            // the app settings request is counted.
            LoadDatabase(ScriptableObjectDatabaseType.Item);
        }

        private void LoadDatabase(ScriptableObjectDatabaseType _eDatabaseType)
        {
            s_iDatabasesLoading++;

            //Loads databases created to drive content
            GameDatabaseLoader.LoadDatabase(_eDatabaseType, OnDatabaseLoaded);
        }

        private void OnDatabaseLoaded(ScriptableObjectDatabase _databaseSO)
        {
            s_iDatabasesLoading--;

            if (s_iDatabasesLoading == 0)
            {
                LoadProgression();
            }
        }

        private void LoadProgression()
        {
            MonoBehaviourSingleton<SaveLoadManager>.Instance.LoadProgressionOnGameStart(SaveLoadManager.strProgressionCharacterName, OnGameFileLoaded);
        }

        private void OnGameFileLoaded()
        {
            OnStartStatTrackingInitialization?.Invoke();
            ReadyToFinishProgressionLoading();
        }

        private static void ReadyToFinishProgressionLoading()
        {
            s_bFinishProgressionLoading = true;
        }

        private static void FinishProgressionLoading()
        {
            OnProgressionLoaded?.Invoke();
            // Clearing the subscribers means each listener runs once; later ones go through the
            // immediate path in AddProgressionLoadedListener.
            OnProgressionLoaded = null;

            bProgressionLoaded = true;
        }

        public static void OnBackToMainMenu()
        {
            // Only the flag is reset, so listeners added afterwards are queued until the next
            // finished load.
            bProgressionLoaded = false;
        }

        public static void AddProgressionLoadedListener(Action _delegate)
        {
            if (bProgressionLoaded)
            {
                _delegate?.Invoke();
                return;
            }

            OnProgressionLoaded += _delegate;
        }
    }
}
