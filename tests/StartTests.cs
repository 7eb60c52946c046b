/*
 * Checks that a boot reads the settings file written before it, restoring the last played
 * character, and that the promotion unlocker exists after boot.
 */
using ELLEDEX.SaveLoad;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void BootLoadsTheSettingsFileWrittenBeforeIt()
    {
        Boot();

        Assert.Equal(string.Empty, SaveLoadManager.strLastPlayedCharacter);
        Assert.NotNull(SaveLoadManager.Instance.PromotionItemUnlocker);

        RunFramesUntilDone(done => SaveLoadManager.SaveLastPlayedCharacter("Ann", done));
        Boot();

        Assert.Equal("Ann", SaveLoadManager.strLastPlayedCharacter);
    }
}
