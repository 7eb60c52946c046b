/*
 * Round-trips game settings of each kind (bool, int, float, string and a string list) through
 * storage and a new boot. It also checks when the last played character may start from its save.
 * Finally, it checks that with no save/load implementation, writes are dropped and every read
 * falls back to its default.
 */
using System.Collections.Generic;
using ELLEDEX.SaveLoad;
using Xunit;

public class SettingsTests : GameTest
{
    [Fact]
    public void SettingsOfEachKindAreReadBackAfterANewStart()
    {
        Boot();

        SaveLoadManager.SaveGameSettingValue("Fullscreen", true);
        SaveLoadManager.SaveGameSettingValue("Quality", 2);
        SaveLoadManager.SaveGameSettingValue("Volume", 0.5f);
        SaveLoadManager.SaveGameSettingValue("Language", "de");
        SaveLoadManager.SaveGameSettingValue("Bindings", new List<string> { "W", "A" });
        RunFramesUntilDone(done => SaveLoadManager.SaveGameSettingsToStorage(done));
        Boot();

        Assert.True(SaveLoadManager.bLoadGameSettingBool("Fullscreen", false));
        Assert.Equal(2, SaveLoadManager.iLoadGameSettingInt("Quality", 0));
        Assert.Equal(0.5f, SaveLoadManager.fLoadGameSettingFloat("Volume", 1f));
        Assert.Equal("de", SaveLoadManager.strLoadGameSettingString("Language", "en"));
        Assert.Equal(new List<string> { "W", "A" }, SaveLoadManager.Instance.LoadGameSettingsDataWithKey("Bindings", new List<string>()));
        // A key that was never saved returns the supplied default, here 7.
        Assert.Equal(7, SaveLoadManager.iLoadGameSettingInt("Missing", 7));
        Assert.Equal(m_strSaveFolder, SaveLoadManager.strGetSaveFileRootFolder());
    }

    [Fact]
    public void LastPlayedCharacterCanStartOnlyWithItsProgressionFile()
    {
        Boot();
        SaveLoadManager saveLoadManager = SaveLoadManager.Instance;

        // With no last played character, the check fails and the name is empty. With a name but no
        // progression file, it still fails but returns the name. After the progression is written
        // to storage, it succeeds.
        Assert.False(saveLoadManager.bCanStartGameWithLastSavedProgressionFile(out string strLastSavedName));
        Assert.Equal(string.Empty, strLastSavedName);

        SaveLoadManager.SaveLastPlayedCharacter("Ann");
        Assert.False(saveLoadManager.bCanStartGameWithLastSavedProgressionFile(out strLastSavedName));
        Assert.Equal("Ann", strLastSavedName);

        Assert.True(GameStart.bStartProgression("Ann"));
        RunFramesUntilDone(done => saveLoadManager.SaveProgressionToStorage(done));

        Assert.True(saveLoadManager.bCanStartGameWithLastSavedProgressionFile(out strLastSavedName));
    }

    [Fact]
    public void WithoutAnImplementationCallsReturnDefaults()
    {
        // This test runs without Boot, so only the host is reset before the implementation is
        // cleared. The save of 2 is then ignored, reads return 5, and the root folder is empty.
        UnityEngine.UnityHost.Reset();
        SaveLoadManager.SetSaveLoadImplementation(null);

        SaveLoadManager.SaveGameSettingValue("Quality", 2);

        Assert.Equal(5, SaveLoadManager.iLoadGameSettingInt("Quality", 5));
        Assert.Equal(string.Empty, SaveLoadManager.strGetSaveFileRootFolder());
    }
}
