using System;
using System.IO;
using ELLEDEX.SaveLoad;
using HuB.Scripts.Interfaces.Objects;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: the scenes as Unity would load them from their scene files, the boot, the frames,
/// and one character played as the game's menu would.
/// </summary>
public static class GameStart
{
    public const string c_strBootScene = "Boot";
    public const string c_strGameScene = "Game";

    /// <summary>
    /// Bounds every wait here: a condition that never holds gives false after 100 frames instead of
    /// hanging.
    /// </summary>
    private const int c_iMaxFrames = 100;

    public static void RegisterScenes()
    {
        UnityHost.RegisterScene(c_strBootScene, () =>
        {
            // Each entry names a database scene registered below and its type; the loader is
            // filled straight from this JSON, as from its scene file.
            JsonUtility.FromJsonOverwrite("""
                { "m_arDatabases": [
                    { "m_scene": { "m_strSceneName": "AppSettingsDatabase" }, "m_eDatabaseType": "AppSettings" },
                    { "m_scene": { "m_strSceneName": "ItemDatabase" }, "m_eDatabaseType": "Item" },
                    { "m_scene": { "m_strSceneName": "PromotionDatabase" }, "m_eDatabaseType": "PromotionItemContainers" } ] }
                """, new GameObject("GameDatabaseLoader").AddComponent<GameDatabaseLoader>());

            // Added in this order because OrderedInitializer, starting on the first frame, runs
            // whichever of these implement IOrderedInitializable in the order they were added.
            GameObject saveLoad = new GameObject("SaveLoad");
            saveLoad.AddComponent<FileSaveLoadImplementation>();
            saveLoad.AddComponent<SaveLoadManager>();
            saveLoad.AddComponent<OrderedInitializer>();
        });

        RegisterDatabaseScene("AppSettingsDatabase", """
            { "m_bPersistent": true, "m_databaseSO": { "m_eDatabaseType": "AppSettings" } }
            """);

        RegisterDatabaseScene("ItemDatabase", """
            { "m_databaseSO": { "m_eDatabaseType": "Item", "m_liCachedReferences": [
                { "m_strGuid": "7c1e0a52d94b4f0c", "m_scriptableObject": { "$type": "ELLEDEX.SaveLoad.PromotionItem, ELLEDEX", "m_strGuid": "7c1e0a52d94b4f0c" } },
                { "m_strGuid": "b83f6d10e2a74c95", "m_scriptableObject": { "$type": "ELLEDEX.SaveLoad.PromotionItem, ELLEDEX", "m_strGuid": "b83f6d10e2a74c95" } } ] } }
            """);

        // The container refers to its items by the same two guids that ItemDatabase caches.
        RegisterDatabaseScene("PromotionDatabase", """
            { "m_databaseSO": { "m_eDatabaseType": "PromotionItemContainers", "m_liCachedReferences": [
                { "m_strGuid": "e4a90c7f31d24b68", "m_scriptableObject": {
                    "$type": "ELLEDEX.SaveLoad.PromotionItemContainer, ELLEDEX",
                    "m_strContainerTitle": "Founders Pack", "m_strContainerCode": "FOUNDERS",
                    "m_arPromotionItems": [
                        { "$type": "ELLEDEX.SaveLoad.PromotionItem, ELLEDEX", "m_strGuid": "7c1e0a52d94b4f0c" },
                        { "$type": "ELLEDEX.SaveLoad.PromotionItem, ELLEDEX", "m_strGuid": "b83f6d10e2a74c95" } ] } } ] } }
            """);

        UnityHost.RegisterScene(c_strGameScene, () => new GameObject("GameProgressionLoader").AddComponent<GameProgressionLoader>());
    }

    private static void RegisterDatabaseScene(string _strSceneName, string _strInitializerJson)
    {
        // The builder runs at each load, so each load gets a new initializer.
        UnityHost.RegisterScene(_strSceneName, () =>
            JsonUtility.FromJsonOverwrite(_strInitializerJson, new GameObject("GameDatabaseInitializer").AddComponent<GameDatabaseInitializer>()));
    }

    /// <summary>
    /// Starts the game over a save folder and runs frames until the ordered initialization is done.
    /// </summary>
    public static bool bBoot(string _strSaveFolder)
    {
        // A relative folder is made absolute against the current directory before anything reads
        // the path.
        Application.persistentDataPath = Path.GetFullPath(_strSaveFolder);

        RegisterScenes();
        UnityHost.LoadFirstScene(c_strBootScene);

        // Instance may still be null during the first frames, hence the null-conditional; a
        // non-null PromotionItemUnlocker is taken as the end of boot.
        return bRunFramesUntil(() => SaveLoadManager.Instance?.PromotionItemUnlocker != null);
    }

    /// <summary>
    /// False when the condition is not met within the frame limit or the application quit first.
    /// </summary>
    public static bool bRunFramesUntil(Func<bool> _bCondition)
    {
        for (int i = 0; i < c_iMaxFrames; i++)
        {
            // A condition already true runs no frame; one first holding after frame 3 returns true
            // at i = 3.
            if (_bCondition())
                return true;

            // After a quit no more frames run; the condition gets one last check.
            if (!UnityHost.bRunFrame())
                return _bCondition();
        }

        return _bCondition();
    }

    /// <summary>
    /// True once a quit went through within the frame limit.
    /// </summary>
    public static bool bRunFramesUntilQuit()
    {
        for (int i = 0; i < c_iMaxFrames; i++)
        {
            if (!UnityHost.bRunFrame())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Sets the progression character, loads the game scene and waits for OnProgressionLoaded.
    /// </summary>
    public static bool bStartProgression(string _strCharacterName)
    {
        // Set before the game scene is asked to load.
        SaveLoadManager.SetPlayerCharacterName(0, _strCharacterName);

        bool bProgressionLoaded = false;
        // Subscribed before the load is asked for, since the load only finishes in a later frame.
        GameProgressionLoader.AddProgressionLoadedListener(() => bProgressionLoaded = true);
        // Additive keeps the boot scene and its SaveLoadManager loaded beside the game scene.
        SceneManager.LoadSceneAsync(c_strGameScene, LoadSceneMode.Additive);

        return bRunFramesUntil(() => bProgressionLoaded);
    }

    /// <summary>
    /// What the main menu does when a character is played, and no more; it prints each step.
    /// </summary>
    public static bool bPlayCharacter(string _strCharacterName)
    {
        bool bSettingsSaved = false;
        SaveLoadManager.SaveLastPlayedCharacter(_strCharacterName, () => bSettingsSaved = true);
        // Only printed; a save not done in time does not stop the play.
        Console.WriteLine($"Last played character saved as '{_strCharacterName}': {bRunFramesUntil(() => bSettingsSaved)}");

        if (!bStartProgression(_strCharacterName))
        {
            Console.WriteLine("Progression did not load.");
            return false;
        }

        SaveLoadManager saveLoadManager = SaveLoadManager.Instance;
        Console.WriteLine($"Progression loaded: GameVersion {saveLoadManager.LoadProgressionDataWithKey(PlayerProgressionKeys.c_strGameVersion, string.Empty)}, SaveFileVersion {saveLoadManager.LoadProgressionDataWithKey(PlayerProgressionKeys.c_strSaveFileVersion, 0u)}");

        saveLoadManager.EnableOnApplicationQuitAutoSave();
        Application.Quit();

        bool bQuit = bRunFramesUntilQuit();
        Console.WriteLine($"Quit after the auto save: {bQuit}, progression file on disc: {SaveLoadManager.Instance.bCanStartGameWithLastSavedProgressionFile(out _)}");

        return bQuit;
    }
}
