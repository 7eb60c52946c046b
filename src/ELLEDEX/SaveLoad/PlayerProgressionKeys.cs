/*
 * Holds the fixed string keys for the progression part of save data, grouped by topic with blank
 * lines between groups. Because they are C# const fields, each value is copied into calling code
 * when it is compiled, so changing a value means rebuilding every assembly that uses it.
 */
namespace ELLEDEX.SaveLoad
{
    // This class stores all the key words used for the Player Progression portion of save data
    public static class PlayerProgressionKeys
    {
        public const string c_strGameVersion                        = "GameVersion";
        public const string c_strSaveFileVersion                    = "SaveFileVersion";

        public const string c_strPlayerExperience                   = "PlayerExperience";
        public const string c_strPlayerCurrency                     = "PlayerCurrency";
        public const string c_strPlayerReputation                   = "PlayerReputation";
        public const string c_strPlayerCredit                       = "PlayerCredit";

        public const string c_strPlayerSpellData                    = "PlayerSpellData";
        public const string c_strPlayerArtifactData                 = "PlayerArtifactData";

        public const string c_strUnlockedSpells                     = "UnlockedSpells";
        public const string c_strActiveStatModifications            = "ActiveStatModifications";
        public const string c_strCompletedDungeonFloors             = "CompletedDungeonFloors";

        public const string c_strStatTrackingData                   = "StatTrackingData";

        public const string c_strSmartphoneData                     = "SmartphoneData";

        public const string c_strHowToPlayScreenSeen                = "HowToPlayScreenSeen";

        public const string c_strUnlockedProgressionMilestones      = "UnlockedProgressionMilestones";
        public const string c_strUnlockedNonDefaultCustomizationPieces = "UnlockedNonDefaultCustomizationPieces";

        public const string c_strRescuedSchoolmates                 = "RescuedSchoolmates";

        public const string c_strDungeonRunSaveData                 = "DungeonRunSaveData";

        public const string c_strVisitedHubRooms                    = "VisitedHubRooms";

        /// <summary>
        /// The constant name and its string differ here: any code using c_strCollectedArtifacts
        /// reads or writes under "ImprintedArtifacts". Renaming the constant leaves the key
        /// unchanged, but editing the string changes the key itself. The same split applies to the
        /// next two constants.
        /// </summary>
        public const string c_strCollectedArtifacts                 = "ImprintedArtifacts";
        public const string c_strCollectedPropEntities              = "ImitatedEntities";
        public const string c_strCollectedCompanionEntities         = "CompaniedEntities";
        public const string c_strCollectedBossEntities              = "CollectedBossEntities";
        public const string c_strActiveCompanion                    = "ActiveCompanion";

        public const string c_strEncounteredDialogueSpeakers        = "EncounteredDialogueSpeakers";
        public const string c_strSeenFirstEncounterDialogues        = "SeenFirstEncounterDialogues";

        public const string c_strRuneTraySeed                       = "RuneTraySeed";

        public const string c_strSeenStoryActRecaps                 = "SeenStoryActRecaps";

        /// <summary>
        /// The name and the value differ here too: this constant's key is "CollectedAwardRewards",
        /// not the constant's name.
        /// </summary>
        public const string c_strCollectedAchievementRewards        = "CollectedAwardRewards";

        public const string c_strCurrentStoryAct                    = "CurrentStoryAct";
    /// <summary>
    /// Any new key needs a string that no constant above already uses. Two constants with the same
    /// value would point at the same entry.
    /// </summary>
    public const string c_strCompletedTutorialInputHints = "CompletedTutorialInputHints";

    }
}
