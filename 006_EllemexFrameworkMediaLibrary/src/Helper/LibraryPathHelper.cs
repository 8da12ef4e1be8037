using System;
using System.IO;

namespace Ellemex.Framework.MediaLibrary.Helper
{
    /// <summary>
    /// Splits paths the way the library stores them: the drive name ("C:", or "" under a Unix root),
    /// the folder name with leading and trailing separators, the file name and its extension.
    /// </summary>
    public static class LibraryPathHelper
    {
        public static string GetLocalDriveNamePart(string path)
        {
            return (Path.GetPathRoot(path) ?? "").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// The path of a folder without its drive, e.g. \Music\Rock\ for C:\Music\Rock.
        /// </summary>
        public static string GetLocalFolderNamePart(string path)
        {
            string folder = path.Substring(GetLocalDriveNamePart(path).Length).TrimEnd(Path.DirectorySeparatorChar);
            return folder.TrimStart(Path.DirectorySeparatorChar).Length == 0
                ? Path.DirectorySeparatorChar.ToString()
                : Path.DirectorySeparatorChar + folder.TrimStart(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        public static string GetLocalFileNamePart(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        public static string GetDriveNamePart(Uri uri)
        {
            return GetLocalDriveNamePart(uri.LocalPath);
        }

        /// <summary>
        /// The folder part of a file's URI, or the whole of a folder's URI that ends in a separator.
        /// </summary>
        public static string GetFolderNamePart(Uri uri)
        {
            string path = uri.LocalPath;
            return GetLocalFolderNamePart(path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar) + 1));
        }

        public static string GetFileNamePart(Uri uri)
        {
            return Path.GetFileNameWithoutExtension(uri.LocalPath);
        }

        public static string GetExtensionPart(Uri uri)
        {
            return Path.GetExtension(uri.LocalPath);
        }
    }
}
