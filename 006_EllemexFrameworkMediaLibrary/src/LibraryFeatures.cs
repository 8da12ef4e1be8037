using System;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// What a library does besides keeping the catalogue.
    /// </summary>
    [Flags]
    public enum LibraryFeatures
    {
        None = 0,
        FullNameFromFilesystem = 1,
        FileScanning = 2,
        FolderManagement = 4,
    }
}
