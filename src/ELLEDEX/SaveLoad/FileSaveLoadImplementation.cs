/*
 * Implements the save-load interface on the local disc, with every path relative and resolved
 * under Application.persistentDataPath. The component registers itself with SaveLoadManager in
 * Awake. Loads and saves return FileOperation objects that do their file work inside Execute and
 * report either the bytes or the exception message through Complete. Existence checks, listing and
 * deletion run at once.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ELLEDEX.SaveLoad
{
    /// <summary>
    /// Stores save files on disc under Application.persistentDataPath. It sits in the boot scene and
    /// hands itself to the SaveLoadManager in Awake, before the ordered initialization starts.
    /// </summary>
    public class FileSaveLoadImplementation : MonoBehaviour, ISaveLoadImplementation
    {
        /// <summary>
        /// Runs its file work when started and completes on the calling (main) thread.
        /// </summary>
        private class FileOperation : SaveLoadOperationBase<byte[]>
        {
            private readonly Func<string, byte[]> m_funcExecute;

            public FileOperation(string _strPath, Func<string, byte[]> _funcExecute) : base(_strPath)
            {
                m_funcExecute = _funcExecute;
            }

            protected override void Execute()
            {
                byte[] arResult;

                try
                {
                    // Any exception, such as a missing file on load, becomes a failed completion
                    // with null data and the relative path plus message, instead of reaching the
                    // caller.
                    arResult = m_funcExecute(strGetFullPath(m_strPath));
                }
                catch (Exception e)
                {
                    Complete(null, false, $"{m_strPath}: {e.Message}");
                    return;
                }

                Complete(arResult, true);
            }
        }

        private void Awake()
        {
            SaveLoadManager.SetSaveLoadImplementation(this);
        }

        public bool bDirectoryExists(string _strPath)
        {
            return Directory.Exists(strGetFullPath(_strPath));
        }

        public bool bFileExists(string _strPath)
        {
            return File.Exists(strGetFullPath(_strPath));
        }

        public string[] arGetFiles(string _strPath)
        {
            // Only bare file names come back, so callers join them with _strPath themselves; a
            // missing folder throws DirectoryNotFoundException.
            return Directory.GetFiles(strGetFullPath(_strPath)).Select(Path.GetFileName).ToArray();
        }

        public bool bDeleteFile(string _strPath)
        {
            if (!bFileExists(_strPath))
                return false;

            File.Delete(strGetFullPath(_strPath));

            return true;
        }

        public SaveLoadOperationBase<byte[]> LoadRawBytes(string _strPath)
        {
            return new FileOperation(_strPath, File.ReadAllBytes);
        }

        public SaveLoadOperationBase<byte[]> SaveRawBytes(string _strPath, byte[] _arData)
        {
            return new FileOperation(_strPath, strFullPath =>
            {
                // Creates missing parent folders first, so a save into a new subfolder succeeds.
                Directory.CreateDirectory(Path.GetDirectoryName(strFullPath));
                File.WriteAllBytes(strFullPath, _arData);

                // The written bytes become the operation's result.
                return _arData;
            });
        }

        public string strGetSaveFilesRootFolder()
        {
            return Application.persistentDataPath;
        }

        private static string strGetFullPath(string _strPath)
        {
            return Path.Combine(Application.persistentDataPath, _strPath);
        }
    }
}
