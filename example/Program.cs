using System;
using ELLEDEX.SaveLoad;

public static class Program
{
    /// <summary>
    /// Example &lt;save folder&gt; [character]: boots the game over the save folder, then plays the named
    /// character, else the last played one.
    /// </summary>
    public static int Main(string[] _arArgs)
    {
        if (_arArgs.Length == 0)
        {
            Console.WriteLine("usage: Example <save folder> [character]");
            return 2;
        }

        bool bBooted = GameStart.bBoot(_arArgs[0]);
        Console.WriteLine($"Booted over {SaveLoadManager.strGetSaveFileRootFolder()}: {bBooted}");

        bool bCanContinue = SaveLoadManager.Instance.bCanStartGameWithLastSavedProgressionFile(out string strLastPlayedCharacter);
        Console.WriteLine($"Last played character: '{strLastPlayedCharacter}', its progression file found: {bCanContinue}");

        string strCharacterName = _arArgs.Length > 1 ? _arArgs[1] : strLastPlayedCharacter;

        if (string.IsNullOrEmpty(strCharacterName))
        {
            Console.WriteLine("No character to play: name one after the save folder.");
            return 1;
        }

        return GameStart.bPlayCharacter(strCharacterName) ? 0 : 1;
    }
}
