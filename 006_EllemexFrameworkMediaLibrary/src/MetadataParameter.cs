/*
 * Combines a file, its folder and its drive from one query row into an IMetadataParameter for
 * metadata code. Callers set the four settable properties first, and the getters read them. From
 * these the getters derive a change time, an escaped media path, an owner object and a media
 * object id that is looked up when first read. Reading OwnerId links the file to the folder and
 * the folder to the drive before it returns the file.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.Data.Metadata.Edm;
using System.Data.Objects;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.MediaLibrary
{
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instatiated inside query")]
    internal class MetadataParameter : IMetadataParameter
    {
        public DateTime FileChangeTime
        {
            get { return File.FileModificationTime; }
        }

        public IMediaPath MediaPath
        {
            get
            {
                IVolumeDescriptor vd = VolumeDescriptor.Deserialize(Drive.VolumeId);
                // Joins folder, name and extension, turns backslashes into slashes, then escapes;
                // "\Photos\" with "a b" and ".jpg" gives "/Photos/a%20b.jpg".
                string path = Uri.EscapeUriString((Folder.FolderName + File.FileName + File.Extension).Replace('\\', '/'));
                return new MediaPath(vd, path, false);
            }
        }

        public object OwnerId
        {
            get 
            {
                Folder.Drive = Drive;
                File.Folder = Folder;
                return File;
            }
        }

        private MediaObjectId mediaObjectId;

        public MediaObjectId MediaObjectId
        {
            get
            {
                // A found id is cached. With a folder id of 0 the result stays null, and after a
                // null or a caught failure the lookup runs again on the next read.
                if (mediaObjectId == null && MediaObjectFolderId != 0)
                {
                    try
                    {
                        string filename = File.FileName + File.Extension;
                        string driveName = Drive.DriveName;
                        // If the drive is not mapped as a drive (i.e.: it has an UNC Windows root) then files are saved as URLs (i.e.: %20 are the spaces).
                        if (driveName.Length != 2) filename = Uri.UnescapeDataString(filename);
                        mediaObjectId = MediaLibrary.ObjectIdPathMapper.GetObjectIdFromWindowsBaseName(MediaObjectFolderId, filename);
                    }
                    catch (Exception ex)
                    {
                        // SmmException and I/O-related errors leave the id null, while every other
                        // exception propagates.
                        if (!(ex is SmmException || ex.IsIORelatedException())) throw;
                    }
                }
                return mediaObjectId;
            }
        }

        public long MediaObjectFolderId { get; set; }
        public Folder Folder { get; set; }
        public File File { get; set; }
        public Drive Drive { get; set; }
    }
}
