using System;
using System.Collections.Generic;
using System.IO;
using ELLEDEX.SaveLoad;
using Xunit;

public class CharacterTests : GameTest
{
    private static CharacterSheet LoadCharacter(string _strCharacterName, CharacterSheet _defaultSheet)
    {
        CharacterSheet loadedSheet = null;
        SaveLoadManager.LoadCharacterConfiguration(_defaultSheet, _strCharacterName, sheet => loadedSheet = sheet);
        // Fails the test when bRunFramesUntil returns false, so a load whose callback never fires
        // is not handed back as null.
        Assert.True(GameStart.bRunFramesUntil(() => loadedSheet != null));

        return loadedSheet;
    }

    [Fact]
    public void CharactersAreSavedLoadedListedAndDeleted()
    {
        Boot();
        SaveLoadManager saveLoadManager = SaveLoadManager.Instance;
        CharacterSheet ann = CharacterSheet.Create("Ann", 4);
        RunFramesUntilDone(done => saveLoadManager.SaveCharacterCustomizationDataToDisc(ann, "Ann", done));
        RunFramesUntilDone(done => saveLoadManager.SaveCharacterCustomizationDataToDisc(CharacterSheet.Create("Bob", 2), "Bob", done));
        // Exactly one before-serialize call shows that saving Ann ran the hook once.
        Assert.Equal(1, ann.m_iBeforeSerializeCalls);
        Assert.True(File.Exists(Path.Combine(m_strSaveFolder, "Characters", "Character_Ann.char")));

        CharacterSheet defaultSheet = CharacterSheet.Create("Default", 1);
        CharacterSheet loadedAnn = LoadCharacter("Ann", defaultSheet);
        Assert.Equal(4, loadedAnn.m_iLevel);
        Assert.Equal(1, loadedAnn.m_iAfterDeserializeCalls);
        // Cid has no saved file, so the default values are expected, yet in a distinct object
        // rather than the sheet that was passed in.
        Assert.NotSame(defaultSheet, LoadCharacter("Cid", defaultSheet));
        Assert.Equal("Default", LoadCharacter("Cid", defaultSheet).m_strName);

        SaveLoadManager.SetPlayerCharacterName(0, "Ann");
        SaveLoadManager.SetPlayerCharacterName(1, "Bob");
        CharacterSheet playerTwo = null;
        SaveLoadManager.LoadPlayerCharacterConfiguration(defaultSheet, 1, sheet => playerTwo = sheet);
        Assert.True(GameStart.bRunFramesUntil(() => playerTwo != null));
        Assert.Equal("Bob", playerTwo.m_strName);

        List<string> liLoadedNames = new List<string>();
        bool bLoadFinished = false;
        Action onLoadFinished = () => bLoadFinished = true;
        SaveLoadManager.OnLoadFromStorageFinished += onLoadFinished;
        saveLoadManager.LoadCharacterCustomizationFiles<CharacterSheet>(sheet => liLoadedNames.Add(sheet.m_strName));
        Assert.True(GameStart.bRunFramesUntil(() => bLoadFinished));
        SaveLoadManager.OnLoadFromStorageFinished -= onLoadFinished;
        liLoadedNames.Sort();
        Assert.Equal(new[] { "Ann", "Bob" }, liLoadedNames);

        // Bob has a character file but no progression file, and the call is expected to return
        // false while still removing the character file.
        Assert.False(saveLoadManager.bDeleteCharacter("Bob"));
        Assert.False(File.Exists(Path.Combine(m_strSaveFolder, "Characters", "Character_Bob.char")));

        Assert.True(GameStart.bStartProgression("Ann"));
        RunFramesUntilDone(done => saveLoadManager.SaveProgressionToStorage(done));
        // Once Ann's progression is saved, deleting returns true and removes the progression file,
        // and a second delete returns false.
        Assert.True(saveLoadManager.bDeleteCharacter("Ann"));
        Assert.False(File.Exists(Path.Combine(m_strSaveFolder, "Progression", "Progression_Ann.save")));
        Assert.False(saveLoadManager.bDeleteCharacter("Ann"));
    }

    [Fact]
    public void ACharacterIsExportedAndImportedThroughTheFileDialogs()
    {
        Boot();
        SaveLoadManager saveLoadManager = SaveLoadManager.Instance;
        string strExportPath = Path.Combine(m_strSaveFolder, "Desktop", "Ann.char");

        // Two paths are queued on standard input: the export dialog reads the first and the import
        // dialog reads the second.
        Console.SetIn(new StringReader(strExportPath + "\n" + strExportPath + "\n"));
        Assert.True(saveLoadManager.bExportCharacter(CharacterSheet.Create("Ann", 4), "Ann"));
        CharacterSheet imported = saveLoadManager.ImportCharacter<CharacterSheet>();

        Assert.Equal(4, imported.m_iLevel);
        Assert.Equal(1, imported.m_iAfterDeserializeCalls);

        // Empty input makes both dialogs cancel, so export returns false and import returns null.
        Console.SetIn(new StringReader(string.Empty));
        Assert.False(saveLoadManager.bExportCharacter(CharacterSheet.Create("Bob", 2), "Bob"));
        Assert.Null(saveLoadManager.ImportCharacter<CharacterSheet>());
    }
}
