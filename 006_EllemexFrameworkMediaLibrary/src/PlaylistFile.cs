/*
 * Maps the row that links one playlist to one file at a given position, and loads either side on
 * demand through the entity's Context. CreateNewPlaylistFile builds a row from a playlist's key
 * and adds it to a context without saving, while Delete marks a row for deletion. The File and
 * Playlist properties load on first read. When set, they require saved entities and copy those
 * entities' keys into FKFile and FKPlaylist. LoadAndInitWithFile reads a playlist's rows in
 * Position order through a join that reaches each row's file, folder and drive.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Data;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.MediaLibrary
{
    [Serializable()]
    [DataContract(IsReference = true)]
	[EdmEntityType(NamespaceName="Model", Name="PlaylistFile")]
	public class PlaylistFile : EntityBase
	{
        /// <summary>
        /// The joins are inner joins, so a row whose file, folder or drive is missing is left out;
        /// results are ordered by Position.
        /// </summary>
        private static QueryAdapter1<Entities, long, IQueryable<PlaylistFileEntry>> PlaylistFileEntryByPlaylistKeyQuery = new QueryAdapter1<Entities, long, IQueryable<PlaylistFileEntry>>(
            (entities, key) => from playlistFile in entities.PlaylistFile
                               where playlistFile.FKPlaylist == key
                               join file in entities.File on playlistFile.FKFile equals file.PKFile
                               join folder in entities.Folder on file.FKFolder equals folder.PKFolder
                               join drive in entities.Drive on folder.FKDrive equals drive.PKDrive
                               orderby playlistFile.Position
                               select new PlaylistFileEntry { PlaylistFile = playlistFile, File = file, Folder = folder, Drive = drive });
        /// <summary>
        /// Looks a playlist up by its primary key; LoadPlaylist takes the first result.
        /// </summary>
        private static QueryAdapter1<Entities, long, IQueryable<Playlist>> PlaylistByKeyQuery = new QueryAdapter1<Entities, long, IQueryable<Playlist>>(
            (entities, key) => entities.Playlist.Where(item => item.PKPlaylist == key));

		#region Factory Method
	
		/// <summary>
		/// Does no validation; a key of 0 marks a row not yet saved.
		/// </summary>
		public static PlaylistFile CreatePlaylistFile(long pKPlaylistFile, long fKPlaylist, long fKFile, int position)
		{
			PlaylistFile playlistFile = new PlaylistFile();
			playlistFile.PKPlaylistFile = pKPlaylistFile;
			playlistFile.FKPlaylist = fKPlaylist;
			playlistFile.FKFile = fKFile;
			playlistFile.Position = position;
			return playlistFile;
		}

		#endregion
		#region Primitive Properties
	
		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember]
		public long PKPlaylistFile
		{
			get
			{
				return _PKPlaylistFile;
			}
			set
			{
				// Notifications fire only when the key changes.
				if (_PKPlaylistFile != value)
				{
					ReportPropertyChanging("PKPlaylistFile");
					_PKPlaylistFile = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("PKPlaylistFile");
				}
			}
		}
		private long _PKPlaylistFile;
	
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public long FKPlaylist
		{
			get
			{
				return _FKPlaylist;
			}
			set
			{
				ReportPropertyChanging("FKPlaylist");
				_FKPlaylist = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("FKPlaylist");
			}
		}
		private long _FKPlaylist;
	
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public long FKFile
		{
			get
			{
				return _FKFile;
			}
			set
			{
				ReportPropertyChanging("FKFile");
				_FKFile = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("FKFile");
			}
		}
		private long _FKFile;
	
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public int Position
		{
			get
			{
				return _Position;
			}
			set
			{
				ReportPropertyChanging("Position");
				_Position = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("Position");
			}
		}
		private int _Position;


		#endregion

		#region Navigation Properties
	
		public File File
		{
			get
			{
				// Loads the file on first read and caches it; a null result is looked up again on
				// the next read.
				if ((file == null))
				{
					file = LoadFile();
				}
				return file;
			}
			set
			{
                // A null file or one with PKFile still 0 is rejected, in both cases with
                // ArgumentNullException.
                if (value == null)
                {
                    throw new ArgumentNullException("value", "File entity required.");
                }
                else if (value.PKFile == 0)
                {
                    throw new ArgumentNullException("value", "File entity must be stored to database first.");
                }

                if (ReferenceEquals(file, value))
                {
                    return;
                }
                // FKFile is assigned without a prior comparison, so its setter reports a change
                // even when the key is the same.
                this.FKFile = value.PKFile;
				file = value;
				OnPropertyChanged("File");
			}
		}
		private File file;
	
		public Playlist Playlist
		{
			get
			{
				if ((playlist == null))
				{
					playlist = LoadPlaylist();
				}
				return playlist;
			}
			set
			{
                if (value == null)
                {
                    throw new ArgumentNullException("value", "Playlist entity required.");
                }
                else if (value.PKPlaylist == 0)
                {
                    throw new ArgumentNullException("value", "Playlist entity must be stored to database first.");
                }

                // Assigning the same instance returns early without a Playlist notification.
                if (ReferenceEquals(playlist, value))
                {
                    return;
                }
                this.FKPlaylist = value.PKPlaylist;
				playlist = value;
				OnPropertyChanged("Playlist");
			}
		}
		private Playlist playlist;

		#endregion
        #region Custom Static methods

        public static PlaylistFile CreateNewPlaylistFile(Entities context, Playlist playlist, long fileKey, int position)
        {
            if (playlist == null)
            {
                throw new ArgumentNullException("playlist");
            }

            // Copies the playlist's PKPlaylist, which is 0 if it was never saved. Playlists made
            // by CreateNewPlaylist are already saved and so have a key.
            PlaylistFile playlistFile = CreatePlaylistFile(0, playlist.PKPlaylist, fileKey, position);
            
            // This check runs after the row is built, so a null context throws before anything is
            // added.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The row is only added to the context; it is written when the caller saves.
            context.AddToPlaylistFile(playlistFile);

            return playlistFile;
        }

        public static void Delete(PlaylistFile playlistFile)
        {
            if (playlistFile == null)
            {
                throw new ArgumentNullException("playlistFile");
            }

            Entities context = playlistFile.Context;

            try
            {
                // Only live objects are looked up. GetObjectByKey throws ObjectNotFoundException
                // when no such entity exists, and DeleteObject only marks the row for deletion.
                if (playlistFile.IsObjectAlive)
                {
                    object staleObject = context.GetObjectByKey(playlistFile.EntityKey);
                    context.DeleteObject(staleObject);
                }
            }
            catch (ObjectNotFoundException)
            {
                // Object is already removed, swallow the exception
            }
        }

        /// <summary>
		/// Gets PlaylistFile and init it's media object with playlist file query
		/// </summary>
		/// <param name="playlist"></param>
		/// <returns></returns>
		internal static IEnumerable<PlaylistFile> LoadAndInitWithFile(Playlist playlist)
		{
            // Uses the playlist's Context and key, so a null playlist fails on property access
            // rather than with ArgumentNullException. Only the PlaylistFile part of each joined
            // entry is returned, and AsEnumerable leaves the query unrun until the result is
            // enumerated.
            IQueryable<PlaylistFileEntry> playlistFileEntryQuery = PlaylistFileEntryByPlaylistKeyQuery.Invoke(playlist.Context, playlist.PKPlaylist);
			return playlistFileEntryQuery.Select(item => item.PlaylistFile).AsEnumerable();
		}
        #endregion

        #region Custom instance methods

        private File LoadFile()
        {
            // Without a Context, the lazy load in the File getter cannot query and throws here.
            if (Context == null)
            {
                throw new InvalidOperationException("Context not set.");
            }
            return File.GetFile(Context, this.FKFile);
        }

        private Playlist LoadPlaylist()
		{
			if (this.Context == null)
			{
				throw new InvalidOperationException("Context not set.");
			}
            // First throws InvalidOperationException when no playlist has this key, unlike the
            // FirstOrDefault lookups elsewhere, which return null.
            return PlaylistByKeyQuery.Invoke(this.Context, this.FKPlaylist).First();            
        }

        #endregion
    }
}
