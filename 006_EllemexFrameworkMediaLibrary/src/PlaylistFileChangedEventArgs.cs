/*
 * Event data listing the playlist files removed by a change; the sequence is kept as the same
 * reference that was passed in.
 */
using System;
using System.Collections.Generic;

namespace Ellemex.Framework.MediaLibrary
{
  public class PlaylistFileChangedEventArgs : EventArgs
  {
    public PlaylistFileChangedEventArgs(IEnumerable<PlaylistFile> deletedItems)
    {
      Deleted = deletedItems;
    }

    public IEnumerable<PlaylistFile> Deleted
    {
      get;
      private set;
    }
  }
}
