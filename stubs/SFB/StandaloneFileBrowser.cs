// Stand-in for StandaloneFileBrowser (SFB): no window can open here, so each dialog prints its title
// and reads the chosen path from standard input; an empty line or no input is a cancelled dialog.
using System;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            Console.WriteLine($"{title} (save {defaultName}.{extension}, path on standard input):");

            return Console.ReadLine() ?? string.Empty;
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            Console.WriteLine($"{title} (open *.{extension}, path on standard input):");

            string strPath = Console.ReadLine();

            return string.IsNullOrEmpty(strPath) ? new string[0] : new[] { strPath };
        }
    }
}
