/*
 * Persists three kinds of game data through a pluggable storage backend: a shared game-settings
 * file, one progression file per character, and one customization file per character. Settings and
 * progression are read from storage as raw bytes into Easy Save's in-memory cache. Gameplay code
 * then reads and writes keys against that cache. Later, the cached bytes are written back to
 * storage as a whole. Every storage read or write is an asynchronous operation tracked in a static
 * set. The first one in flight raises a started event, and Update raises the finished event on the
 * frame after the set drains. SetSaveLoadImplementation must run before any storage access; most
 * entry points log an error and bail out until it has.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

using WelroRix.Singletons;
using WelroRix.Unity;
using HuB.Scripts.Interfaces.Objects;

namespace ELLEDEX.SaveLoad
{
	public class SaveLoadManager : MonoBehaviourSingleton<SaveLoadManager>, IOrderedInitializable 
    {
		public static event Action OnBeforeSaveProgressionToStorage;
		public static event Action OnSaveToStorageStarted;
		public static event Action OnSaveToStorageFinished;
		public static event Action OnLoadFromStorageStarted;
		public static event Action OnLoadFromStorageFinished;

		/// <summary>
		/// Operations started but not yet completed; a completed save removes itself here, and this
		/// set being empty is what allows OnSaveToStorageFinished to fire.
		/// </summary>
		private static HashSet<ISaveLoadOperation> s_hashActiveSaveOperations = new HashSet<ISaveLoadOperation>();
		private static HashSet<ISaveLoadOperation> s_hashActiveLoadOperations= new HashSet<ISaveLoadOperation>();

		/// <summary>
		/// Set by a completion handler and consumed by Update, so the finished event is raised from
		/// the main loop on a later frame rather than inside the completion callback.
		/// </summary>
		private static bool s_bAnySaveOperationCompleted = false;
		private static bool s_bAnyLoadOperationCompleted = false;
		private static bool s_bAutoSaveOnApplicationQuitEnabled = false;

		/// <summary>
		/// Blocks SaveProgressionToStorage unless the caller passes _bForce, which the quit
		/// auto-save never does.
		/// </summary>
		public static bool s_bDisableAutoSave = false;
		public static bool s_bSaveAndKeepArtifactsInHub = false;

		public PromotionItemUnlocker PromotionItemUnlocker { get; private set; }

		#region Game Settings
		public const string c_strGameSettingsFilePrefix = "GameSettings";
		public const string c_strGameSettingsFileExtension = "settings";

		public const string c_strUnlockedPromotionContainerGUIDs = "UnlockedPromotionCodes";
		#endregion

		#region Progression Data
		public const string c_strProgressionFolder = "Progression";

		private const string c_strProgressionFilePrefix = "Progression";
		private const string c_strProgressionFileExtension = "save";

		private const string c_strLastPlayedCharacterKey = "LastPlayedCharacter";

		public static string strLastPlayedCharacter { get; private set; }
		public static string strProgressionCharacterName { get; private set; }

		#endregion

		#region Character Data

		public const string c_strCharacterFolder = "Characters";

		private const string c_strCharacterFilePrefix = "Character";
		public const string c_strCharacterFileExtension = "char";

		public static string strPlayerTwoCharacterName { get; private set; }

		#endregion

		#region Save Settings

		/// <summary>
		/// Target of CheckSaveFileVersion. Raising it needs a matching case in
		/// UpgradeSaveFileVersion, because a version with no case leaves the counter unchanged and
		/// the upgrade loop never exits.
		/// </summary>
		public const uint c_iProgressionSaveFileVersion = 3;

		public const uint c_iCharacterSaveFileVersion = 1;

		/// <summary>
		/// Progression and game settings use cache-located settings whose path is created on load.
		/// The character settings are file-located and built when the implementation is set.
		/// </summary>
		private static ES3Settings s_es3ProgressionSettings;
		private static ES3Settings s_es3GameSettings;
		private static ES3Settings s_es3CharacterCustomizationSettings;

		#endregion

		#region Global Variables

		public const string c_strGlobalVariablesName = "global";

		public const string c_strP1CharacterNameGlobalVariableName = "CharacterNameP1";

		#endregion

		#region Implementation
		private static ISaveLoadImplementation s_implementation;
		#endregion

		#region Overrides

		/// <summary>
		/// The initializer is only told Awake finished after the game settings file has been loaded
		/// into the cache, so later steps can read settings and the last played character.
		/// </summary>
		public void OrderedAwake(OrderedInitializer.InitializationCallback _finishedCallback)
		{
			CreateInstance();

			LoadGameSettingsIntoCache(() => _finishedCallback());


		}

		public void OrderedStart(OrderedInitializer.InitializationCallback _finishedCallback)
		{
			PromotionItemUnlocker = new PromotionItemUnlocker();

			_finishedCallback?.Invoke();
		}

        /// <summary>
        /// Polls the completion flags every frame; this is the only place the storage-finished
        /// events for save and load are raised outside the empty-folder paths.
        /// </summary>
        private void Update()
        {
			ProcessActiveSaveOperations();
			ProcessActiveLoadOperations();
        }
        #endregion

        /// <summary>
        /// Must be called before any save or load; it also rebuilds the character customization
        /// settings used by export.
        /// </summary>
        public static void SetSaveLoadImplementation(ISaveLoadImplementation _implementation)
        {
			s_implementation = _implementation;

			InitializeSettings();
        }

        private static bool bValidateImplementation()
        {
			if (s_implementation == null)
            {
				Debug.LogError("No Save Load Implementation has been set!");

				return false;
            }

			return true;
        }

		/// <summary>
		/// The flag keeps the quit handler from being subscribed twice, since repeated += on the
		/// same delegate would add it again.
		/// </summary>
		public void EnableOnApplicationQuitAutoSave()
        {
			if (s_bAutoSaveOnApplicationQuitEnabled)
				return;

			s_bAutoSaveOnApplicationQuitEnabled = true;

			Application.wantsToQuit += ApplicationQuitStarted;
        }

		public void DisableOnApplicationQuitAutoSave()
        {
			if (!s_bAutoSaveOnApplicationQuitEnabled)
				return;

			s_bAutoSaveOnApplicationQuitEnabled = false;

			Application.wantsToQuit -= ApplicationQuitStarted;
		}
        #region Initialization

		private static void InitializeSettings()
        {
			s_es3CharacterCustomizationSettings = new ES3Settings(c_strCharacterFolder, ES3Settings.defaultSettings)
			{
				location = ES3.Location.File
			};
		}

		/// <summary>
		/// Static events outlive this instance, so these subscriber lists are cleared when the
		/// singleton is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			OnBeforeSaveProgressionToStorage = null;

			OnSaveToStorageFinished = null;
		}
		#endregion

		#region Load Methods

		/// <summary>
		/// The out value is assigned before any check, so the caller gets the remembered name even
		/// when the result is false. True needs a non-empty name, an implementation and an existing
		/// progression file on storage.
		/// </summary>
		public bool bCanStartGameWithLastSavedProgressionFile(out string o_strLastSavedName)
		{
			o_strLastSavedName = strLastPlayedCharacter;

			if (string.IsNullOrEmpty(strLastPlayedCharacter))
				return false;

			if (!bValidateImplementation())
				return false;

			string strProgressionPath = strGetProgressionFilePath(strLastPlayedCharacter);

			if (!s_implementation.bFileExists(strProgressionPath))
				return false;

			return true;
		}

		/// <summary>
		/// Each call replaces the settings object, so keys read afterwards come from the cache
		/// entry for "GameSettings.settings". When no file exists, the cache stays empty and the
		/// last played character reads back as an empty string.
		/// </summary>
		public void LoadGameSettingsIntoCache(Action _callback)
        {
			s_es3GameSettings = new ES3Settings( ES3.Location.Cache );
			s_es3GameSettings.path = strGetGameSettingsFileName();

			LoadFileIntoCache(s_es3GameSettings, () =>
			{
				strLastPlayedCharacter = strLoadGameSettingString(c_strLastPlayedCharacterKey, string.Empty);

				_callback?.Invoke();
			});
		}

        /// <summary>
        /// After loading, the current application version is written into the progression cache
        /// before the version check. WipeProgressionSaveData keeps that key, so a wipe never
        /// removes it.
        /// </summary>
        internal void LoadProgressionOnGameStart(string _strCharacterName, Action _callback)
        {
			LoadProgressionSaveDataIntoCache(_strCharacterName, () =>
			{
				SaveProgressionData(PlayerProgressionKeys.c_strGameVersion, Application.version);

				CheckSaveFileVersion();

				_callback?.Invoke();
			});
        }

        /// <summary>
        /// Points the shared progression settings at this character's file, e.g. "Hero" gives
        /// "Progression/Progression_Hero.save". Every later progression read, write or key check
        /// goes to that cache entry until another character is loaded.
        /// </summary>
        public void LoadProgressionSaveDataIntoCache(string _strCharacterName, Action _callback)
		{
			s_es3ProgressionSettings = new ES3Settings(ES3.Location.Cache);
			s_es3ProgressionSettings.path = strGetProgressionFilePath(_strCharacterName);

			LoadFileIntoCache(s_es3ProgressionSettings, _callback);
		}

		/// <summary>
		/// Updates the static first, then writes the key into the settings cache and persists the
		/// whole settings file, so callers need not call SaveGameSettingsToStorage themselves.
		/// </summary>
		public static void SaveLastPlayedCharacter(string _strCharacterName, Action _finishedCallback = null)
		{
			strLastPlayedCharacter = _strCharacterName;

			SaveGameSettingValue(c_strLastPlayedCharacterKey, strLastPlayedCharacter);

			SaveGameSettingsToStorage(_finishedCallback);
		}

		public static void SetPlayerCharacterName(int _iPlayerId, string _strCharacterName)
		{
			// Player ID 0 sets the progression character, and any other ID sets player two.
			if (_iPlayerId == 0)
				strProgressionCharacterName = _strCharacterName;
			else
				strPlayerTwoCharacterName = _strCharacterName;
		}

		/// <summary>
		/// Only the cached copy is removed; the progression file on storage is left as it is.
		/// </summary>
		public static void RemoveProgressionFromCache()
		{
			if (s_es3ProgressionSettings == null)
				return;

			ES3.DeleteFile(s_es3ProgressionSettings);
		}

		/// <summary>
		/// The game version key serves as the marker of loaded progression, because
		/// LoadProgressionOnGameStart writes it on every load.
		/// </summary>
		public static bool bAnyProgressionKeyExists() => bProgressionKeyExists(PlayerProgressionKeys.c_strGameVersion);

		public static bool bProgressionKeyExists(string _strKey)
		{
			return ES3.KeyExists(_strKey, s_es3ProgressionSettings);
		}
        #endregion

        #region Save

		/// <summary>
		/// Copies a stored file into the Easy Save cache under the same path. The callback runs
		/// after the load whether or not it succeeded; only a successful result is written to the
		/// cache. A missing file calls back immediately and leaves the cache untouched.
		/// </summary>
		private static void LoadFileIntoCache(ES3Settings _es3Settings, Action _callback)
		{
			if (!bValidateImplementation())
				return;

			if (s_implementation.bFileExists(_es3Settings.path))
			{
				var loadingOperation = s_implementation.LoadRawBytes(_es3Settings.path);

				OnLoadOperationStarted(loadingOperation, (op) =>
				{
					if (loadingOperation != null && loadingOperation.eStatus == LoadingOperationStatus.Succeeded)
					{
						ES3.SaveRaw(loadingOperation.Result, _es3Settings);
					}

					_callback?.Invoke();
				});
			}
			else
			{
				_callback?.Invoke();
			}
		}

		/// <summary>
		/// A missing version key reads as 0. Example: a file at version 1 runs 1→2 and then 2→3,
		/// wiping progression both times, while a version-0 file jumps straight to 3 with no wipe.
		/// A file already at 3 or above skips the loop but is still written back to storage.
		/// </summary>
		private void CheckSaveFileVersion ()
        {
			uint iCurrentSaveFileVersion = LoadProgressionDataWithKey(PlayerProgressionKeys.c_strSaveFileVersion, (uint)0);

            while (iCurrentSaveFileVersion < c_iProgressionSaveFileVersion)
            {
				UpgradeSaveFileVersion(ref iCurrentSaveFileVersion);
            }

			// The version upgrade writes SaveFileVersion into the progression cache, so the
			// progression file on storage gets the upgraded version at once.
			SaveToStorage(s_es3ProgressionSettings);
        }

		private void UpgradeSaveFileVersion (ref uint r_iCurrentSaveFileVersion)
        {
            switch (r_iCurrentSaveFileVersion)
            {
				case 0:
					UpgradeSaveFileVersion0ToCurrent(ref r_iCurrentSaveFileVersion);
					break;
				case 1:
					UpgradeSaveFileVersion1To2(ref r_iCurrentSaveFileVersion);
					break;
				case 2:
					UpgradeSaveFileVersion2To3(ref r_iCurrentSaveFileVersion);
					break;
			}
        }

		/// <summary>
		/// Version 0 is treated as a fresh file, so it is stamped with the current version directly
		/// and no data is wiped.
		/// </summary>
		private void UpgradeSaveFileVersion0ToCurrent(ref uint r_iCurrentSaveFileVersion)
        {
			SaveProgressionSaveFileVersionUpdate(ref r_iCurrentSaveFileVersion, c_iProgressionSaveFileVersion);
		}

		private void UpgradeSaveFileVersion1To2 (ref uint r_iCurrentSaveFileVersion)
        {
			DebugHelper.Log($"SaveFileVersionUpgrade 1 to 2: Wiping Progression Save Data.", LogPrefix.SaveLoadManager);

			WipeProgressionSaveData();

			SaveProgressionSaveFileVersionUpdate(ref r_iCurrentSaveFileVersion, 2);
		}

		private void UpgradeSaveFileVersion2To3(ref uint r_iCurrentSaveFileVersion)
		{
			DebugHelper.Log($"SaveFileVersionUpgrade 2 to 3: Wiping Progression Save Data.", LogPrefix.SaveLoadManager);

			WipeProgressionSaveData();

			SaveProgressionSaveFileVersionUpdate(ref r_iCurrentSaveFileVersion, 3);
		}

		/// <summary>
		/// Writes the new version into the cache and advances the caller's counter, which is what
		/// moves the loop in CheckSaveFileVersion forward.
		/// </summary>
		private void SaveProgressionSaveFileVersionUpdate (ref uint r_iOldVersion, uint _iNewVersion)
        {
			DebugHelper.Log($"Upgraded Save File Version from {r_iOldVersion} to {_iNewVersion}.", LogPrefix.SaveLoadManager);

			SaveProgressionData(PlayerProgressionKeys.c_strSaveFileVersion, _iNewVersion);

			r_iOldVersion = _iNewVersion;
        }

		/// <summary>
		/// Deletes every cached progression key except the save-file and game version keys, so the
		/// upgrade stamp and the version written on load survive the wipe.
		/// </summary>
		private void WipeProgressionSaveData()
        {
			bool bSkipKey(string _strKey)
            {
				return _strKey == PlayerProgressionKeys.c_strSaveFileVersion
					|| _strKey == PlayerProgressionKeys.c_strGameVersion;
            }

			foreach (string strKey in ES3.GetKeys(s_es3ProgressionSettings))
            {
				if (bSkipKey(strKey))
					continue;

				DeleteProgressionKey(strKey);
            }
        }

		/// <summary>
		/// Writes to the cache only; nothing reaches storage until SaveProgressionToStorage or the
		/// version check persists the cached file. Objects that implement the custom serialization
		/// callback get OnBeforeCustomSerialize first.
		/// </summary>
		public void SaveProgressionData<T>(string _strKey, T _value)
        {
			if (_value is ICustomSerializationCallbackReceiver serializationCallback)
			{
				serializationCallback.OnBeforeCustomSerialize();
			}

			ES3.Save(_strKey, _value, s_es3ProgressionSettings);
		}

		/// <summary>
		/// Every early exit still invokes the callback, which the quit auto-save depends on to
		/// actually quit. _bForce only overrides s_bDisableAutoSave; a missing implementation or an
		/// empty progression character name still skips the save.
		/// </summary>
		public void SaveProgressionToStorage (Action _finishedCallback, bool _bForce = false)
        {
			if (!bValidateImplementation())
			{
				_finishedCallback?.Invoke();
				return;
			}

			if (!_bForce && s_bDisableAutoSave)
            {
				_finishedCallback?.Invoke();
				return;
            }

			if (string.IsNullOrEmpty(strProgressionCharacterName))
            {
				_finishedCallback?.Invoke();
				return;
			}

			// Raised before the cache is read, so subscribers can write their last values into the
			// progression cache and have them included in this save.
			OnBeforeSaveProgressionToStorage?.Invoke();

			SaveToStorage(s_es3ProgressionSettings, _finishedCallback);
		}

		public static void SaveGameSettingsToStorage (Action _finishedCallback = null)
        {
			if (!bValidateImplementation())
				return;

			SaveToStorage(s_es3GameSettings, _finishedCallback);
		}

		/// <summary>
		/// Reads the whole cached file as bytes and hands them to the backend under the same path,
		/// so storage receives a full snapshot of the cache rather than individual keys.
		/// </summary>
		private static void SaveToStorage(ES3Settings _es3Settings, Action _finishedCallback = null)
		{
			byte[] newSaveFile = ES3.LoadRawBytes(_es3Settings);

			var saveOperation = s_implementation.SaveRawBytes(_es3Settings.path, newSaveFile);

			OnSaveOperationStarted(saveOperation, (data) =>
			{
				_finishedCallback?.Invoke();
			});
		}

		public static void SaveGameSettingValue<T>(string _strStorageKey, T _value)
        {
			if (!bValidateImplementation())
				return;
			
			ES3.Save(_strStorageKey, _value, s_es3GameSettings);
		}
		#endregion

		#region Auto Save

		/// <summary>
		/// Returning false cancels this quit request. The handler unsubscribes first so the
		/// Application.Quit issued after saving is not intercepted again. The save is deferred to a
		/// coroutine.
		/// </summary>
		private bool ApplicationQuitStarted()
        {
			DebugHelper.Log("ApplicationQuitStarted");

			Application.wantsToQuit -= ApplicationQuitStarted;

			StartCoroutine(coroSaveEndOfFrame());

			return false;
		}

        /// <summary>
        /// Waits one frame before saving, then quits from the save callback. Because every exit of
        /// SaveProgressionToStorage calls back, the application quits even when the save is
        /// skipped.
        /// </summary>
        private System.Collections.IEnumerator coroSaveEndOfFrame()
        {
			yield return null;

			SaveProgressionToStorage(QuitAfterSave);
        }

		private static void QuitAfterSave()
		{
			Application.Quit();
		}
        #endregion

        #region Save Process

		/// <summary>
		/// The completion handler is attached before Start, so an operation that finishes during
		/// Start is still handled. The started event fires only when this add makes the set size
		/// one. Example: two overlapping saves raise it once, and the finished event comes after
		/// both complete.
		/// </summary>
		private static void OnSaveOperationStarted<TObject>(ISaveLoadOperation<TObject> _operation, Action<TObject> _completedCallback)
		{
			_operation.OnCompleted += (op) =>
			{
				OnSaveOperationCompleted(_operation);
			};

			s_hashActiveSaveOperations.Add(_operation);

			DebugHelper.Log($"OnSaveOperationStarted {_operation}.", LogPrefix.SaveLoadManager);

			if (s_hashActiveSaveOperations.Count == 1)
			{
				OnSaveToStorageStarted?.Invoke();
			}

			_operation.Start();

			void OnSaveOperationCompleted(ISaveLoadOperation<TObject> _operation)
			{
				DebugHelper.Log($"OnSaveOperationCompleted {_operation} with result {_operation.eStatus}.", LogPrefix.SaveLoadManager);

				if (_operation.eStatus != LoadingOperationStatus.Succeeded)
				{
					Debug.LogError(_operation.strErrorMessage);
				}

				// The caller's callback runs before removal, so it still sees the operation
				// counted as active.
				_completedCallback?.Invoke(_operation.Result);

				s_hashActiveSaveOperations.Remove(_operation);

				s_bAnySaveOperationCompleted = true;
			}
		}

		/// <summary>
		/// The finished event needs both a completion since the last frame and an empty set. A save
		/// started inside a completion callback keeps the set non-empty and delays the event.
		/// </summary>
		private static void ProcessActiveSaveOperations()
		{
			if (s_bAnySaveOperationCompleted)
			{
				s_bAnySaveOperationCompleted = false;

				if (s_hashActiveSaveOperations.Count == 0)
				{
					OnSaveToStorageFinished?.Invoke();
				}
			}
		}
		#endregion

		#region Progression Load Process

		/// <summary>
		/// Missing keys return _defaultValue. Loaded values that implement the custom serialization
		/// callback get OnAfterCustomDeserialize before being returned.
		/// </summary>
		public T LoadProgressionDataWithKey<T>(string _strKey, T _defaultValue)
		{
			T loadedData = ES3.Load(_strKey, _defaultValue, s_es3ProgressionSettings);

			OnLoadedProgressionData(loadedData);

			return loadedData;
		}

		/// <summary>
		/// A result equal to the default is taken to mean the key was absent. The method then
		/// returns a new instance, or a clone made with Instantiate, so the caller never receives
		/// the passed default object itself.
		/// </summary>
		public T LoadProgressionDataSOWithKey <T>(string _strKey, T _defaultValue) where T : ScriptableObject
        {
			T loadedSO = ES3.Load(_strKey, _defaultValue, s_es3ProgressionSettings);

			if (loadedSO == _defaultValue)
            {
				loadedSO = _defaultValue == null ? ScriptableObject.CreateInstance<T>() : Instantiate(_defaultValue);
            }

			OnLoadedProgressionData(loadedSO);

			return loadedSO;
		}

		private void OnLoadedProgressionData<T>(T _data)
        {
			if (_data == null)
				return;

			if (_data is ICustomSerializationCallbackReceiver serializationCallback)
			{
				serializationCallback.OnAfterCustomDeserialize();
			}
		}
		#endregion

		#region Load Process

		/// <summary>
		/// A missing directory raises the load-finished event directly. An empty directory raises
		/// it only when no other load is in flight. Otherwise each file is loaded asynchronously
		/// and reported through its own callback, and the tracked operations raise the finished
		/// event.
		/// </summary>
		private static void LoadScriptableObjectFilesAtPath<T>(string _strPath, Action<T> _fileLoadedCallback) where T : ScriptableObject
		{
			if (!bValidateImplementation())
				return;

			if (!s_implementation.bDirectoryExists(_strPath))
			{
				OnLoadFromStorageFinished?.Invoke();

				return;
			}

			string[] arCharacterPaths = s_implementation.arGetFiles(_strPath);

			if (arCharacterPaths == null || arCharacterPaths.Length == 0)
			{
				if (s_hashActiveLoadOperations.Count == 0)
				{
					OnLoadFromStorageFinished?.Invoke();
				}

				return;
			}

			for (int i = 0; i < arCharacterPaths.Length; i++)
			{
				DeserializeScriptableObjectInstance(Path.Combine(_strPath, arCharacterPaths[i]), _fileLoadedCallback, default);
			}
		}

		/// <summary>
		/// A missing file calls back at once with a clone of the default or a fresh instance. A
		/// failed load never invokes the callback. A successful one deserializes into a new
		/// instance and runs OnAfterCustomDeserialize.
		/// </summary>
		private static void DeserializeScriptableObjectInstance<T>(string _strPath, Action<T> _fileLoadedCallback, T _defaultValue = default) where T : ScriptableObject
		{
			if (!s_implementation.bFileExists(_strPath))
			{
				_fileLoadedCallback?.Invoke( _defaultValue != null
					? Instantiate(_defaultValue)
					: ScriptableObject.CreateInstance<T>());

				return;
			}

			var loadingOperation = s_implementation.LoadRawBytes(_strPath);

			OnLoadOperationStarted(loadingOperation, (data) =>
			{
				OnCompleted(loadingOperation, data);
			});

			void OnCompleted(SaveLoadOperationBase<byte[]> _operation, byte[] _arResult)
			{
				if (_operation.eStatus != LoadingOperationStatus.Succeeded)
					return;

				T loadedFile = ScriptableObject.CreateInstance<T>();

				ES3.DeserializeInto(_arResult, loadedFile);

				if (loadedFile != null)
				{
					if (loadedFile is ICustomSerializationCallbackReceiver serializationCallback)
					{
						serializationCallback.OnAfterCustomDeserialize();
					}
				}

				_fileLoadedCallback?.Invoke(loadedFile);
			}
		}

		/// <summary>
		/// These game-setting readers return the given default when no implementation is set or the
		/// key is missing from the settings cache.
		/// </summary>
		public static bool bLoadGameSettingBool(string _strStorageKey, bool _bDefaultValue)
		{
			if (!bValidateImplementation())
				return _bDefaultValue;

			return ES3.Load<bool>(_strStorageKey, _bDefaultValue, s_es3GameSettings);
		}

		public static int iLoadGameSettingInt(string _strStorageKey, int _iDefaultValue)
        {
			if (!bValidateImplementation())
				return _iDefaultValue;

			return ES3.Load<int>(_strStorageKey, _iDefaultValue, s_es3GameSettings);
		}

		public static float fLoadGameSettingFloat(string _strStorageKey, float _fDefaultValue)
        {
			if (!bValidateImplementation())
				return _fDefaultValue;

			return ES3.Load<float>(_strStorageKey, _fDefaultValue, s_es3GameSettings);
		}

		public static string strLoadGameSettingString(string _strStorageKey, string _strDefaultValue)
        {
			if (!bValidateImplementation())
				return _strDefaultValue;

			return ES3.LoadString(_strStorageKey, _strDefaultValue, s_es3GameSettings);
		}

		public T LoadGameSettingsDataWithKey<T>(string _strKey, T _defaultValue)
        {
			if (!bValidateImplementation())
				return _defaultValue;

			return ES3.Load(_strKey, _defaultValue, s_es3GameSettings);
		}
        #endregion

        #region Load Process

        /// <summary>
        /// Mirrors the save tracking with its own set and flag, so load and save raise their
        /// started and finished events independently of each other.
        /// </summary>
        private static void OnLoadOperationStarted<TObject>(ISaveLoadOperation<TObject> _operation, Action<TObject> _completedCallback)
        {
            _operation.OnCompleted += (op) =>
            {
                OnLoadingOperationCompleted(_operation);
            };

            s_hashActiveLoadOperations.Add(_operation);

            DebugHelper.Log($"OnLoadingOperationStarted {_operation}.", LogPrefix.SaveLoadManager);

            if (s_hashActiveLoadOperations.Count == 1)
            {
                OnLoadFromStorageStarted?.Invoke();
            }

            _operation.Start();

            void OnLoadingOperationCompleted(ISaveLoadOperation<TObject> _operation)
            {
                DebugHelper.Log($"OnLoadingOperationCompleted {_operation} with result {_operation.eStatus}.", LogPrefix.SaveLoadManager);

                if (_operation.eStatus != LoadingOperationStatus.Succeeded)
                {
                    Debug.LogError(_operation.strErrorMessage);
                }

                _completedCallback?.Invoke(_operation.Result);

                s_hashActiveLoadOperations.Remove(_operation);

                s_bAnyLoadOperationCompleted = true;
            }
        }

        private static void ProcessActiveLoadOperations()
        {
            if (s_bAnyLoadOperationCompleted)
            {
                s_bAnyLoadOperationCompleted = false;

                if (s_hashActiveLoadOperations.Count == 0 && OnLoadFromStorageFinished != null)
                {
                    OnLoadFromStorageFinished?.Invoke();
                }
            }
        }
        #endregion

        #region Character Data

        /// <summary>
        /// Matches SetPlayerCharacterName: id 0 is the progression character and any other id is
        /// player two.
        /// </summary>
        public static string strGetPlayerCharacterName (int _iPlayerId)
        {
            return _iPlayerId == 0 ? strProgressionCharacterName : strPlayerTwoCharacterName;
        }

		/// <summary>
		/// Serializes the value directly and writes the bytes through the backend to
		/// "Characters/Character_&lt;name&gt;.char", bypassing the cache. The callback runs on
		/// success, on a failed operation and when an exception is thrown before the operation
		/// starts.
		/// </summary>
		public void SaveCharacterCustomizationDataToDisc<T>(T _value, string _strCharacterName, Action _finishedCallback)
		{
			void OnCompleted(SaveLoadOperationBase<byte[]> _operation, byte[] _arResult)
			{
				if (_operation.eStatus != LoadingOperationStatus.Succeeded)
				{
					Debug.LogError(_operation.strErrorMessage);
				}

				_finishedCallback?.Invoke();
			}

            try
			{
				if (_value is ICustomSerializationCallbackReceiver serializationCallback)
				{
					serializationCallback.OnBeforeCustomSerialize();
				}

				byte[] serializedData = ES3.Serialize(_value);

				var saveOperation = s_implementation.SaveRawBytes(strGetCharacterFilePath(_strCharacterName), serializedData);

				OnSaveOperationStarted(saveOperation, data => OnCompleted(saveOperation, data));
			}
			catch (Exception e)
            {
				Debug.LogException(e);

				_finishedCallback?.Invoke();
            }
		}

		public void LoadCharacterCustomizationFiles <T>(Action<T> _fileLoadedCallback) where T : ScriptableObject
        {
			LoadScriptableObjectFilesAtPath(c_strCharacterFolder, _fileLoadedCallback);
        }

        /// <summary>
        /// When the resolved name has no file, the callback receives a clone of _defaultValue or a
        /// new instance instead of nothing.
        /// </summary>
        public static void LoadPlayerCharacterConfiguration<T>(T _defaultValue, int _iPlayer, Action<T> _loadedCallback) where T : ScriptableObject
        {
			LoadCharacterConfiguration(_defaultValue, strGetPlayerCharacterName(_iPlayer), _loadedCallback);
        }

		public static void LoadCharacterConfiguration<T>(T _defaultValue, string _strCharacterName, Action<T> _loadedCallback) where T : ScriptableObject
        {
			DeserializeScriptableObjectInstance(strGetCharacterFilePath(_strCharacterName), _loadedCallback, _defaultValue);
        }
		#endregion

		#region Character Management

		#region Character Deletion

		/// <summary>
		/// Removes the key from the progression cache only; storage changes on the next save.
		/// </summary>
		public void DeleteProgressionKey(string _strKey)
        {
			ES3.DeleteKey(_strKey, s_es3ProgressionSettings);
		}

		/// <summary>
		/// Returns true only when both files existed. The character file is deleted before the
		/// progression file is checked, so a false result can still mean the character file was
		/// removed.
		/// </summary>
		public bool bDeleteCharacter (string _strCharacterName)
		{
			string strCharacterFilePath = strGetCharacterFilePath(_strCharacterName);

			if (!bValidateImplementation())
				return false;

			if (!s_implementation.bFileExists(strCharacterFilePath))
				return false;
			
			s_implementation.bDeleteFile(strCharacterFilePath);

			string strProgressionPath = strGetProgressionFilePath(_strCharacterName);

			if (!s_implementation.bFileExists(strProgressionPath))
				return false;
			
			s_implementation.bDeleteFile(strProgressionPath);

			return true;
		}
		#endregion

		#region Character Export

		/// <summary>
		/// Returns false when the dialog is cancelled, signalled by an empty path, or when any step
		/// throws; exceptions are logged. An empty name is offered as "CustomCharacter". The write
		/// goes straight to the chosen path, not through the storage backend.
		/// </summary>
		public bool bExportCharacter <T>(T _configuration, string _strName) where T : ScriptableObject
		{
			try
			{
				if (_configuration is ICustomSerializationCallbackReceiver serializationCallback)
				{
					serializationCallback.OnBeforeCustomSerialize();
				}

				byte[] serializedData = ES3.Serialize(_configuration);

				string strTmpName = !string.IsNullOrEmpty(_strName) ? _strName : "CustomCharacter";

				DebugHelper.Log($"Export Character {_strName} open file browser.");

                string strExportPath = SFB.StandaloneFileBrowser.SaveFilePanel
				(
					title: "Export your Character", 
					Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
					defaultName: strTmpName, 
					c_strCharacterFileExtension
				);

				if (string.IsNullOrEmpty(strExportPath))
					return false;

				ES3.SaveRaw(serializedData, strExportPath, s_es3CharacterCustomizationSettings);

                DebugHelper.Log($"Exported Character {_strName} to path {strExportPath}.");

                return true;
			}
			catch (Exception e)
            {
				Debug.LogException(e);

				return false;
            }
		}
		#endregion

		#region Character Import

		/// <summary>
		/// Allows a single selection starting on the desktop and returns null when nothing is
		/// picked. The file is read synchronously through Easy Save, not through the storage
		/// backend.
		/// </summary>
		public T ImportCharacter<T>() where T : ScriptableObject
		{
			string[] arImportPaths = SFB.StandaloneFileBrowser.OpenFilePanel
			(
				title: "Select a Character file", 
				Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
				c_strCharacterFileExtension,
				multiselect: false
			);

			if (arImportPaths == null || arImportPaths.Length == 0 || string.IsNullOrEmpty(arImportPaths[0]))
				return default(T);

			return StandaloneDeserializeScriptableObjectInstance<T>(arImportPaths[0]);
		}

		private T StandaloneDeserializeScriptableObjectInstance<T>(string _strPath, T _defaultValue = default) where T : ScriptableObject
		{
			if (!ES3.FileExists(_strPath))
			{
				return _defaultValue != null
					? Instantiate(_defaultValue)
					: ScriptableObject.CreateInstance<T>();
			}

			byte[] arSerializedData = ES3.LoadRawBytes(_strPath);

			T loadedFile = ScriptableObject.CreateInstance<T>();

			ES3.DeserializeInto(arSerializedData, loadedFile);

			if (loadedFile != null)
			{
				if (loadedFile is ICustomSerializationCallbackReceiver serializationCallback)
				{
					serializationCallback.OnAfterCustomDeserialize();
				}
			}

			return loadedFile;
		}

		/// <summary>
		/// Static counterpart of the private standalone reader, so callers without the singleton
		/// instance can read a character file from an arbitrary path.
		/// </summary>
		public static T GetStandaloneDeserializeScriptableObjectInstance<T>(string _strPath, T _defaultValue = default) where T : ScriptableObject
		{
			if (!ES3.FileExists(_strPath))
			{
				return _defaultValue != null
					? Instantiate(_defaultValue)
					: ScriptableObject.CreateInstance<T>();
			}

			byte[] arSerializedData = ES3.LoadRawBytes(_strPath);

			T loadedFile = ScriptableObject.CreateInstance<T>();

			ES3.DeserializeInto(arSerializedData, loadedFile);

			if (loadedFile != null)
			{
				if (loadedFile is ICustomSerializationCallbackReceiver serializationCallback)
				{
					serializationCallback.OnAfterCustomDeserialize();
				}
			}

			return loadedFile;
		}
		#endregion
		#endregion

		#region Helper

		private static string strGetGameSettingsFileName()
        {
			return c_strGameSettingsFilePrefix + "." + c_strGameSettingsFileExtension;
        }

        /// <summary>
        /// Folder and file name are joined with "/", e.g. "Hero" gives
        /// "Progression/Progression_Hero.save". The name is inserted unchanged, so any separators
        /// it contains end up in the path.
        /// </summary>
        private static string strGetProgressionFilePath(string _strCharacterName)
        {
			return c_strProgressionFolder + "/" + strGetProgressionFileName(_strCharacterName);
        }

		private static string strGetProgressionFileName(string _strCharacterName)
		{
			return c_strProgressionFilePrefix + "_" + _strCharacterName + "." + c_strProgressionFileExtension;
		}
		private static string strGetCharacterFilePath(string _strCharacterName)
		{
			return c_strCharacterFolder + "/" + strGetCharacterFileName(_strCharacterName);
		}

		private static string strGetCharacterFileName(string _strCharacterName)
		{
			return c_strCharacterFilePrefix + "_" + _strCharacterName + "." + c_strCharacterFileExtension;
		}

		/// <summary>
		/// Returns an empty string when no implementation is set, so callers cannot tell a missing
		/// backend from an empty root.
		/// </summary>
		public static string strGetSaveFileRootFolder()
        {
			if (!bValidateImplementation())
				return string.Empty;

			return s_implementation.strGetSaveFilesRootFolder();
        }
		#endregion
	}
}
