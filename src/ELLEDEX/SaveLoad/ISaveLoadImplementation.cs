/*
 * Declares the storage backend calls the save system depends on: directory and file checks,
 * listing, deletion, the save root folder, and byte loads and saves that return a pending
 * operation rather than the data itself.
 */
using UnityEngine;

namespace ELLEDEX.SaveLoad
{
    /// <summary>
    /// Interface for implementation. Last resort for abstraction.
    /// </summary>
    public interface ISaveLoadImplementation
    {
        bool bDirectoryExists( string _strPath );
        bool bFileExists( string _strPath );
        string[] arGetFiles( string _strPath );
        bool bDeleteFile( string _strPath );
        SaveLoadOperationBase< byte[] > LoadRawBytes( string _strPath );
        SaveLoadOperationBase< byte[] > SaveRawBytes( string _strPath, byte[] _arData );
        string strGetSaveFilesRootFolder();



    }

}
