/*
 * Checks the database loader as it runs through the game's frame loop. A requested database
 * arrives only after frames run, and every caller waiting on it is called back with the same
 * instance. Unloading removes databases in sets. The general unload calls spare AppSettings, but
 * naming AppSettings explicitly does remove it. Each test boots a fresh game first.
 */
using System.Collections.Generic;
using ELLEDEX.Database;
using ELLEDEX.SaveLoad;
using Xunit;

public class DatabaseTests : GameTest
{
    /// <summary>
    /// A database counts as loaded exactly when the loader returns a non-null instance for its
    /// type. This method also serves as the predicate for Array.TrueForAll below.
    /// </summary>
    private static bool bIsLoaded(ScriptableObjectDatabaseType _eDatabaseType)
    {
        return GameDatabaseLoader.GetLoadedDatabase(_eDatabaseType) != null;
    }

    [Fact]
    public void EveryCallerWaitingForADatabaseSceneIsCalledAndALoadedOneAnswersAtOnce()
    {
        Boot();
        List<ScriptableObjectDatabase> liCalledBack = new List<ScriptableObjectDatabase>();

        // Both requests are made before any frame runs. Neither callback fires at once, so the
        // list stays empty and the database is not yet loaded.
        GameDatabaseLoader.LoadDatabase(ScriptableObjectDatabaseType.Item, liCalledBack.Add);
        GameDatabaseLoader.LoadDatabase(ScriptableObjectDatabaseType.Item, liCalledBack.Add);
        Assert.Empty(liCalledBack);
        Assert.False(bIsLoaded(ScriptableObjectDatabaseType.Item));

        // Frames are run until both waiting callbacks have fired. The assert fails if that never
        // happens.
        Assert.True(GameStart.bRunFramesUntil(() => liCalledBack.Count == 2));
        Assert.Equal(ScriptableObjectDatabaseType.Item, liCalledBack[0].eDatabaseType);
        // Both callers receive one shared instance, so the two requests do not load the database
        // twice.
        Assert.Same(liCalledBack[0], liCalledBack[1]);

        // Once the database is loaded, a further request calls back at once, without running a
        // frame, with the same instance that GetLoadedDatabase reports.
        GameDatabaseLoader.LoadDatabase(ScriptableObjectDatabaseType.Item, liCalledBack.Add);
        Assert.Equal(3, liCalledBack.Count);
        Assert.Same(GameDatabaseLoader.GetLoadedDatabase(ScriptableObjectDatabaseType.Item), liCalledBack[2]);
    }

    [Fact]
    public void UnloadingKeepsAppSettingsAndCallsBackOnceTheScenesAreGone()
    {
        Boot();
        // All three types are reloaded before each unload variant, so every step starts from the
        // same state.
        ScriptableObjectDatabaseType[] arAllDatabases = { ScriptableObjectDatabaseType.AppSettings, ScriptableObjectDatabaseType.Item, ScriptableObjectDatabaseType.PromotionItemContainers };

        void LoadAll()
        {
            foreach (ScriptableObjectDatabaseType eDatabaseType in arAllDatabases)
            {
                GameDatabaseLoader.LoadDatabase(eDatabaseType);
            }

            // Loads finish only across frames, so this waits until all three types report loaded.
            Assert.True(GameStart.bRunFramesUntil(() => System.Array.TrueForAll(arAllDatabases, bIsLoaded)));
        }

        LoadAll();
        RunFramesUntilDone(done => GameDatabaseLoader.UnloadAllDatabases(() => done()));
        Assert.True(bIsLoaded(ScriptableObjectDatabaseType.AppSettings));
        Assert.False(bIsLoaded(ScriptableObjectDatabaseType.Item));
        Assert.False(bIsLoaded(ScriptableObjectDatabaseType.PromotionItemContainers));

        LoadAll();
        // The "except" variant keeps Item as well as the AppSettings that every general unload
        // keeps.
        RunFramesUntilDone(done => GameDatabaseLoader.UnloadAllDatabasesExcept(() => done(), ScriptableObjectDatabaseType.Item));
        Assert.True(bIsLoaded(ScriptableObjectDatabaseType.AppSettings));
        Assert.True(bIsLoaded(ScriptableObjectDatabaseType.Item));
        Assert.False(bIsLoaded(ScriptableObjectDatabaseType.PromotionItemContainers));

        LoadAll();
        // Unlike the two calls above, naming AppSettings here does unload it.
        RunFramesUntilDone(done => GameDatabaseLoader.UnloadedDatabases(() => done(), ScriptableObjectDatabaseType.Item, ScriptableObjectDatabaseType.AppSettings));
        Assert.False(bIsLoaded(ScriptableObjectDatabaseType.AppSettings));

        // PromotionItemContainers is still loaded from the LoadAll call above. After this call
        // without a callback it reads as gone at once, with no frames run.
        GameDatabaseLoader.UnloadDatabases(ScriptableObjectDatabaseType.PromotionItemContainers);
        Assert.False(bIsLoaded(ScriptableObjectDatabaseType.PromotionItemContainers));
    }
}
