/*
 * Holds one playlist entry's chain of playlist file, file, folder and drive, and keeps their links
 * in step whatever order the parts are assigned in.
 */
using System;

namespace Ellemex.Framework.MediaLibrary
{
  public class PlaylistFileEntry
  {
    private PlaylistFile playlistFile;
    private File file;
    private Folder folder;
    private Drive drive;

    public PlaylistFile PlaylistFile
    {
      get { return playlistFile; }
      // Each setter wires its new value to whichever neighbours are already set. For example,
      // assigning Drive, then Folder, then File ends with folder.Drive and file.Folder both
      // linked.
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }
        playlistFile = value;
        if (file != null)
        {
          playlistFile.File = file;
        }
      }
    }

    public File File
    {
      get { return file; }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }
        file = value;
        if (folder != null)
        {
          file.Folder = folder;
        }
        if (playlistFile != null)
        {
          playlistFile.File = file;
        }
      }
    }

    public Folder Folder
    {
      get { return folder; }
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }
        folder = value;
        if (drive != null)
        {
          folder.Drive = drive;
        }
        if (file != null)
        {
          file.Folder = folder;
        }
      }
    }

    public Drive Drive
    {
      get { return drive; }
      set
      {
        // Unlike the other setters, this one accepts null and passes it on to folder.Drive.
        drive = value;
        if (folder != null)
        {
          folder.Drive = drive;
        }
      }
    }
  }
}
