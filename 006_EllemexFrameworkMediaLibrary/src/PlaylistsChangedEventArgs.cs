/*
 * Carries the added, modified and deleted playlists for a playlist-change notification.
 */
using System.Collections.Generic;

namespace Ellemex.Framework.MediaLibrary
{
    public class PlaylistsChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// The constructor is internal, so only this assembly creates these args. The three
        /// sequences are stored as given, with no copy or null check.
        /// </summary>
        internal PlaylistsChangedEventArgs(System.Collections.Generic.IEnumerable<Playlist> addedPlaylists,
                                           System.Collections.Generic.IEnumerable<Playlist> modifiedPlaylists,
                                           System.Collections.Generic.IEnumerable<Playlist> deletedPlaylists)
        {
            Added = addedPlaylists;
            Modified = modifiedPlaylists;
            Deleted = deletedPlaylists;
        }

        public IEnumerable<Playlist> Added { get; private set; }
        public IEnumerable<Playlist> Modified { get; private set; }
        public IEnumerable<Playlist> Deleted { get; private set; }
    }
}
