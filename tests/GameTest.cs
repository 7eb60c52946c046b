using System;
using System.IO;
using System.Reflection;
using ELLEDEX.SaveLoad;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays over its own save folder; the engine stand-in is reset around it.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string m_strSaveFolder = Directory.CreateTempSubdirectory().FullName;

    /// <summary>
    /// A new start of the game, as after the last one was quit from the main menu.
    /// </summary>
    protected void Boot()
    {
        GameProgressionLoader.OnBackToMainMenu();
        UnityHost.Reset();

        // The boot scene's loader lives as long as the game and never leaves this event; a new process
        // would start without the last start's subscription.
        typeof(GameDatabaseInitializer).GetField(nameof(GameDatabaseInitializer.OnDatabaseInitializerLoaded), BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

        Assert.True(GameStart.bBoot(m_strSaveFolder));
    }

    protected static void RunFramesUntilDone(Action<Action> _operation)
    {
        bool bDone = false;
        _operation(() => bDone = true);

        Assert.True(GameStart.bRunFramesUntil(() => bDone));
    }

    public void Dispose()
    {
        GameProgressionLoader.OnBackToMainMenu();
        UnityHost.Reset();
        Directory.Delete(m_strSaveFolder, true);
    }
}
