/*
 * Exercises progression start and the progression cache. Starting a progression loads the Item and
 * AppSettings databases, fires stat tracking once and stamps the game and save-file versions.
 * Saved data at file version 0 is kept, while versions 1 and 2 are wiped; all three end stamped as
 * 3. Progression data stays in a cache until SaveProgressionToStorage writes it to the character's
 * file. An application quit with auto-save enabled waits for that write to finish.
 */
using System.IO;
using ELLEDEX.Database;
using ELLEDEX.SaveLoad;
using UnityEngine;
using Xunit;

public class ProgressionTests : GameTest
{
    [Fact]
    public void ProgressionStartsAfterItsDatabasesAndStampsTheVersions()
    {
        Boot();
        int iStatTrackingCalls = 0;
        // The handler is removed right after the start so it cannot count calls made in later
        // tests through the shared event.
        GameProgressionLoader.StatTrackingInitializeEvent onStatTracking = () => iStatTrackingCalls++;
        GameProgressionLoader.OnStartStatTrackingInitialization += onStatTracking;

        Assert.True(GameStart.bStartProgression("Ann"));
        GameProgressionLoader.OnStartStatTrackingInitialization -= onStatTracking;

        Assert.NotNull(GameDatabaseLoader.GetLoadedDatabase(ScriptableObjectDatabaseType.Item));
        Assert.NotNull(GameDatabaseLoader.GetLoadedDatabase(ScriptableObjectDatabaseType.AppSettings));
        Assert.Equal(1, iStatTrackingCalls);
        // Right after the start, the cache already holds Application.version and the current
        // save-file version constant.
        Assert.Equal(Application.version, SaveLoadManager.Instance.LoadProgressionDataWithKey(PlayerProgressionKeys.c_strGameVersion, string.Empty));
        Assert.Equal(SaveLoadManager.c_iProgressionSaveFileVersion, SaveLoadManager.Instance.LoadProgressionDataWithKey(PlayerProgressionKeys.c_strSaveFileVersion, 0u));

        bool bLateListenerCalled = false;
        // A listener added after the progression has loaded is called at once. After
        // OnBackToMainMenu, a new listener is held and is not called.
        GameProgressionLoader.AddProgressionLoadedListener(() => bLateListenerCalled = true);
        Assert.True(bLateListenerCalled);

        GameProgressionLoader.OnBackToMainMenu();
        bool bMenuListenerCalled = false;
        GameProgressionLoader.AddProgressionLoadedListener(() => bMenuListenerCalled = true);
        Assert.False(bMenuListenerCalled);
    }

    /// <summary>
    /// Each row gives a stored save-file version and whether the currency key survives the next
    /// start: 0 keeps it, 1 and 2 lose it.
    /// </summary>
    [Theory]
    [InlineData(0u, true)]
    [InlineData(1u, false)]
    [InlineData(2u, false)]
    public void OlderSaveFileVersionsAreUpgradedAndOneAndTwoAreWiped(uint _iSaveFileVersion, bool _bDataKept)
    {
        Boot();
        Assert.True(GameStart.bStartProgression("Ann"));
        // This overwrites the stamped version with the row's value and adds a currency key. Both
        // are written to storage so the next boot reads the older version.
        SaveLoadManager.Instance.SaveProgressionData(PlayerProgressionKeys.c_strSaveFileVersion, _iSaveFileVersion);
        SaveLoadManager.Instance.SaveProgressionData(PlayerProgressionKeys.c_strPlayerCurrency, 40);
        RunFramesUntilDone(done => SaveLoadManager.Instance.SaveProgressionToStorage(done));

        Boot();
        Assert.True(GameStart.bStartProgression("Ann"));

        Assert.Equal(_bDataKept, SaveLoadManager.bProgressionKeyExists(PlayerProgressionKeys.c_strPlayerCurrency));
        // Even after a wipe some keys exist, because the start stamps the versions again.
        Assert.True(SaveLoadManager.bAnyProgressionKeyExists());
        Assert.Equal(3u, SaveLoadManager.Instance.LoadProgressionDataWithKey(PlayerProgressionKeys.c_strSaveFileVersion, 0u));

        // The upgraded version is on storage at once, so the next start does not wipe again.
        RunFramesUntilDone(done => SaveLoadManager.Instance.LoadProgressionSaveDataIntoCache("Ann", done));
        Assert.Equal(3u, SaveLoadManager.Instance.LoadProgressionDataWithKey(PlayerProgressionKeys.c_strSaveFileVersion, 0u));
    }

    [Fact]
    public void ProgressionLoadsOnceWhenTheItemDatabaseIsAlreadyLoaded()
    {
        Boot();
        // Item is loaded before the progression starts. The assert expects bRunFramesUntil to
        // return false, meaning stat tracking never fires a second time.
        RunFramesUntilDone(done => GameDatabaseLoader.LoadDatabase(ScriptableObjectDatabaseType.Item, _ => done()));
        int iStatTrackingCalls = 0;
        GameProgressionLoader.StatTrackingInitializeEvent onStatTracking = () => iStatTrackingCalls++;
        GameProgressionLoader.OnStartStatTrackingInitialization += onStatTracking;

        Assert.True(GameStart.bStartProgression("Ann"));
        Assert.False(GameStart.bRunFramesUntil(() => iStatTrackingCalls > 1));
        GameProgressionLoader.OnStartStatTrackingInitialization -= onStatTracking;

        Assert.NotNull(GameDatabaseLoader.GetLoadedDatabase(ScriptableObjectDatabaseType.AppSettings));
    }

    [Fact]
    public void ProgressionDataIsKeptInTheCacheUntilSavedToStorage()
    {
        Boot();
        Assert.True(GameStart.bStartProgression("Ann"));
        SaveLoadManager saveLoadManager = SaveLoadManager.Instance;
        // The file path is built from the save folder, a Progression subfolder and Progression_
        // followed by the character name and .save.
        string strProgressionFile = Path.Combine(m_strSaveFolder, "Progression", "Progression_Ann.save");

        CharacterSheet sheet = CharacterSheet.Create("Ann", 5);
        saveLoadManager.SaveProgressionData("Sheet", sheet);
        saveLoadManager.SaveProgressionData(PlayerProgressionKeys.c_strPlayerCurrency, 40);
        // Saving a CharacterSheet calls its before-serialize hook once. Loading it back calls
        // after-deserialize once on the returned copy.
        Assert.Equal(1, sheet.m_iBeforeSerializeCalls);
        Assert.Equal(40, saveLoadManager.LoadProgressionDataWithKey(PlayerProgressionKeys.c_strPlayerCurrency, 0));

        CharacterSheet defaultSheet = CharacterSheet.Create("Default", 1);
        CharacterSheet loadedSheet = saveLoadManager.LoadProgressionDataSOWithKey("Sheet", defaultSheet);
        Assert.Equal(5, loadedSheet.m_iLevel);
        Assert.Equal(1, loadedSheet.m_iAfterDeserializeCalls);

        // A missing key yields a new object carrying the default's values, not the default
        // instance itself.
        CharacterSheet missingSheet = saveLoadManager.LoadProgressionDataSOWithKey("Missing", defaultSheet);
        Assert.NotSame(defaultSheet, missingSheet);
        Assert.Equal(1, missingSheet.m_iLevel);

        saveLoadManager.DeleteProgressionKey("Sheet");
        Assert.False(SaveLoadManager.bProgressionKeyExists("Sheet"));

        int iBeforeSaveCalls = 0;
        bool bSaveFinished = false;
        System.Action onBeforeSave = () => iBeforeSaveCalls++;
        System.Action onSaveFinished = () => bSaveFinished = true;
        SaveLoadManager.OnBeforeSaveProgressionToStorage += onBeforeSave;
        SaveLoadManager.OnSaveToStorageFinished += onSaveFinished;

        // With auto-save disabled, a plain save leaves the currency off storage. Passing true
        // writes it anyway, and the before-save event fires only for that forced write, so it
        // counts 1.
        SaveLoadManager.s_bDisableAutoSave = true;
        RunFramesUntilDone(done => saveLoadManager.SaveProgressionToStorage(done));
        Assert.DoesNotContain(PlayerProgressionKeys.c_strPlayerCurrency, File.ReadAllText(strProgressionFile));

        RunFramesUntilDone(done => saveLoadManager.SaveProgressionToStorage(done, true));
        SaveLoadManager.s_bDisableAutoSave = false;
        SaveLoadManager.OnBeforeSaveProgressionToStorage -= onBeforeSave;
        Assert.Contains(PlayerProgressionKeys.c_strPlayerCurrency, File.ReadAllText(strProgressionFile));
        Assert.Equal(1, iBeforeSaveCalls);
        // The finished event is awaited over frames rather than assumed to fire with the done
        // callback.
        Assert.True(GameStart.bRunFramesUntil(() => bSaveFinished));

        // Removing the progression from the cache leaves no keys at all.
        SaveLoadManager.RemoveProgressionFromCache();
        Assert.False(SaveLoadManager.bAnyProgressionKeyExists());
    }

    [Fact]
    public void AQuitWithAutoSaveWaitsForTheProgressionSave()
    {
        Boot();
        Assert.True(GameStart.bStartProgression("Ann"));
        string strProgressionFile = Path.Combine(m_strSaveFolder, "Progression", "Progression_Ann.save");
        bool bCurrencyOnStorage() => File.ReadAllText(strProgressionFile).Contains(PlayerProgressionKeys.c_strPlayerCurrency);

        SaveLoadManager.Instance.SaveProgressionData(PlayerProgressionKeys.c_strPlayerCurrency, 40);
        // Enabling and then disabling auto-save leaves the quit unsaved. The next frame reports
        // the quit and the currency never reaches storage.
        SaveLoadManager.Instance.EnableOnApplicationQuitAutoSave();
        SaveLoadManager.Instance.DisableOnApplicationQuitAutoSave();
        Application.Quit();
        Assert.False(UnityHost.bRunFrame());
        Assert.False(bCurrencyOnStorage());

        Boot();
        Assert.True(GameStart.bStartProgression("Ann"));
        SaveLoadManager.Instance.SaveProgressionData(PlayerProgressionKeys.c_strPlayerCurrency, 40);
        SaveLoadManager.Instance.EnableOnApplicationQuitAutoSave();
        // With auto-save enabled, the quit does not write at once. The currency is on storage only
        // after frames run until the quit completes.
        Application.Quit();
        Assert.False(bCurrencyOnStorage());

        Assert.True(GameStart.bRunFramesUntilQuit());
        Assert.True(bCurrencyOnStorage());
    }
}
