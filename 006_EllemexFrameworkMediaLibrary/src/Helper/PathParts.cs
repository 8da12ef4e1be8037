/*
 * Splits a media file path into its full folder, extension, file name and last folder segment. The
 * path comes either as a raw string or from a metadata provider's item URI, taken as a local path.
 */
using System;
using System.IO;

namespace Ellemex.Framework.MediaLibrary.Helper
{
    class PathParts
    {
        public static PathParts CreateFromMetadataProvider(MetadataProvider metadata)
        {
            return CreateFromOriginalFilePath(metadata.ItemUri.LocalPath);
        }

        public static PathParts CreateFromOriginalFilePath(string originalFilePath)
        {
            var target = new PathParts();

            // On a null or empty path, every property of the returned object stays null and
            // nothing is thrown.
            if (!String.IsNullOrEmpty(originalFilePath))
            {
                string filename = Path.GetDirectoryName(originalFilePath);
                target.FullFolder = LibraryPathHelper.GetLocalFolderNamePart(filename);
                target.Extension = Path.GetExtension(originalFilePath);
                target.FileName = LibraryPathHelper.GetLocalFileNamePart(originalFilePath);
                // Path.GetFileName on the directory string gives its final segment. For
                // C:\Music\Rock\song.mp3 the directory is C:\Music\Rock, so this yields Rock and
                // Extension is .mp3.
                target.LastPartOfFolder = Path.GetFileName(filename);
            }

            return target;
        }

        public string FullFolder { get; private set; }
        public string Extension { get; private set; }
        public string FileName { get; private set; }
        public string LastPartOfFolder { get; private set; }
    }
}
