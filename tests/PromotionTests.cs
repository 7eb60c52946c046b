/*
 * Redeems promotion codes through the unlocker and checks the returned data and how many storage
 * writes each redemption starts. It also checks that unlocked containers persist in game settings
 * and are applied again after a new boot.
 */
using System;
using System.Collections.Generic;
using ELLEDEX.Database;
using ELLEDEX.SaveLoad;
using Xunit;

public class PromotionTests : GameTest
{
    private const string c_strFoundersContainerGuid = "e4a90c7f31d24b68";
    private const string c_strFoundersItemGuid = "7c1e0a52d94b4f0c";

    /// <summary>
    /// Counts the save-start events raised during one redemption and runs frames until the callback
    /// delivers its data. The nullable struct tells "not yet called" apart from a returned result.
    /// </summary>
    private static PromotionItemUnlocker.PromotionItemUnlockData UnlockCode(string _strCode, out int o_iSettingsWrites)
    {
        int iSettingsWrites = 0;
        Action onSaveStarted = () => iSettingsWrites++;
        PromotionItemUnlocker.PromotionItemUnlockData? unlockData = null;

        SaveLoadManager.OnSaveToStorageStarted += onSaveStarted;
        SaveLoadManager.Instance.PromotionItemUnlocker.UnlockPromotionCode(_strCode, data => unlockData = data);
        Assert.True(GameStart.bRunFramesUntil(() => unlockData != null));
        SaveLoadManager.OnSaveToStorageStarted -= onSaveStarted;

        o_iSettingsWrites = iSettingsWrites;
        return unlockData.Value;
    }

    [Fact]
    public void ARedeemedCodeUnlocksItsItemsAndIsAppliedAgainAfterANewStart()
    {
        Boot();

        // The first valid redemption unlocks the item and starts exactly one settings write.
        PromotionItemUnlocker.PromotionItemUnlockData unlockData = UnlockCode("FOUNDERS", out int iSettingsWrites);
        Assert.True(unlockData.m_bValidCode);
        Assert.False(unlockData.m_bAlreadyUnlocked);
        Assert.Equal("Founders Pack", unlockData.m_strContainerTitle);
        Assert.Equal(1, iSettingsWrites);
        Assert.True(SaveLoadManager.Instance.PromotionItemUnlocker.bIsPromotionItemUnlocked(c_strFoundersItemGuid));

        // Redeeming the same code again reports it as already unlocked and writes nothing.
        unlockData = UnlockCode("FOUNDERS", out iSettingsWrites);
        Assert.True(unlockData.m_bAlreadyUnlocked);
        Assert.Equal(0, iSettingsWrites);

        // Codes match case-sensitively, so the lower-case form is rejected without a write.
        unlockData = UnlockCode("founders", out iSettingsWrites);
        Assert.False(unlockData.m_bValidCode);
        Assert.False(unlockData.m_bAlreadyUnlocked);
        Assert.Equal(0, iSettingsWrites);

        Boot();
        PromotionItemUnlocker unlocker = SaveLoadManager.Instance.PromotionItemUnlocker;
        // After the reboot, settings hold the container GUID. The item unlock is restored over
        // frames, and the container database is unloaded once that has happened.
        Assert.Equal(new List<string> { c_strFoundersContainerGuid }, SaveLoadManager.Instance.LoadGameSettingsDataWithKey(SaveLoadManager.c_strUnlockedPromotionContainerGUIDs, new List<string>()));
        Assert.True(GameStart.bRunFramesUntil(() => unlocker.bIsPromotionItemUnlocked(c_strFoundersItemGuid)));
        Assert.True(unlocker.bIsPromotionCodeUnlocked(c_strFoundersContainerGuid));
        Assert.True(GameStart.bRunFramesUntil(() => GameDatabaseLoader.GetLoadedDatabase(ScriptableObjectDatabaseType.PromotionItemContainers) == null));
    }
}
