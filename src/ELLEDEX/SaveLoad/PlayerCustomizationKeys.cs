namespace ELLEDEX.SaveLoad
{
    // This class stores all the key words used for the player customization related portion of save data
    public static class PlayerCustomizationKeys
    {
        /// <summary>
        /// These strings are stored in save data, so renaming one orphans the values already saved
        /// under it.
        /// </summary>
        public const string c_strCharacterName      = "CharacterName";
        public const string c_strPlayerCharacterVisuals = "PlayerCharacterVisuals";
    }
}
