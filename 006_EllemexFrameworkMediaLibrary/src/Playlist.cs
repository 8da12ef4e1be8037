/*
 * Persists named playlists, each with a numeric type and sort mode, and manages the PlaylistFile
 * rows that place files in them. CreateNewPlaylist adds and saves a playlist immediately so that
 * it has a database key before any files are attached. AddFile and AddFiles then create
 * PlaylistFile rows through PlaylistFile.CreateNewPlaylistFile, taking positions from a counter
 * kept on each instance. LoadPlaylist finds a playlist by name, type and sort mode, and Delete
 * marks one for deletion through its own Context. When a playlist is removed from its context,
 * OnRemoveDependentEntitiesFromContext also removes all of its PlaylistFile rows.
 */
using System;
using System.Data.Objects;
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
	[EdmEntityType(NamespaceName="Model", Name="Playlist")]
	public class Playlist : EntityBase
	{
        /// <summary>
        /// int.MaxValue / 2 is 1073741823; positions for newly added files count up from this
        /// value. Those files therefore sort after rows with smaller stored positions, and the
        /// remaining half of the range leaves room to count up without overflow.
        /// </summary>
        private const int UnspecifiedPosition = int.MaxValue / 2;

        /// <summary>
        /// Matches the name, type number and sort mode exactly; LoadPlaylist uses only the first
        /// match.
        /// </summary>
        private static QueryAdapter3<Entities, string, int, int, IQueryable<Playlist>> PlaylistByNameQuery =
            new QueryAdapter3<Entities, string, int, int, IQueryable<Playlist>>(
                (entities, name, type, sortingMode) => entities.Playlist.Where(item => item.Name == name && item.TypeAsNumber == type && item.SortingMode == sortingMode));
        /// <summary>
        /// Returns the file rows of one playlist ordered by Position; RemovePlaylistFiles walks
        /// this list.
        /// </summary>
        private static QueryAdapter1<Entities, long, IQueryable<PlaylistFile>> PlaylistFileByPlaylistKeyQuery =
            new QueryAdapter1<Entities, long, IQueryable<PlaylistFile>>(
                (entities, key) => entities.PlaylistFile.Where(item => item.FKPlaylist == key).OrderBy(item => item.Position));

		#region Factory Method
	
		/// <summary>
		/// SortingMode is not set here, so it stays at the int default 0 unless the caller sets it.
		/// </summary>
		public static Playlist CreatePlaylist(long pKPlaylist, string name, int typeAsNumber)
		{
            Playlist playlist = new Playlist();
			playlist.PKPlaylist = pKPlaylist;
			playlist.Name = name;
            playlist.TypeAsNumber = typeAsNumber;
			return playlist;
		}

		#endregion
		#region Primitive Properties
	
		[EdmScalarProperty(EntityKeyProperty=true, IsNullable=false)]
		[DataMember]
		public long PKPlaylist
		{
			get
			{
				return _PKPlaylist;
			}
			set
			{
				// Only a real key change raises notifications.
				if (_PKPlaylist != value)
				{
					ReportPropertyChanging("PKPlaylist");
					_PKPlaylist = StructuralObject.SetValidValue(value);
					ReportPropertyChanged("PKPlaylist");
				}
			}
		}
		private long _PKPlaylist;
	
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				ReportPropertyChanging("Name");
				// false makes null invalid for the non-nullable Name column.
				_Name = StructuralObject.SetValidValue(value, false);
				ReportPropertyChanged("Name");
			}
		}
		private string _Name;
	
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public int TypeAsNumber
		{
			get
			{
				return _TypeAsNumber;
			}
			set
			{
				ReportPropertyChanging("TypeAsNumber");
				_TypeAsNumber = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("TypeAsNumber");
			}
		}
		private int _TypeAsNumber;
	
		[EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
		[DataMember]
		public int SortingMode
		{
			get
			{
				return _SortingMode;
			}
			set
			{
				ReportPropertyChanging("SortingMode");
				_SortingMode = StructuralObject.SetValidValue(value);
				ReportPropertyChanged("SortingMode");
			}
		}
		private int _SortingMode;

        #endregion

        #region Custom static methods

        public static Playlist LoadPlaylist(Entities context, string name, int type, AlbumSortingMode sortMode)
        {
            // The enum is cast to int to match the stored column; the method returns null when no
            // playlist matches.
            return PlaylistByNameQuery.Invoke(context, name, type, (int) sortMode).FirstOrDefault();
        }

        public static void Delete(Playlist playlist)
        {
            if (playlist == null)
            {
                throw new ArgumentNullException("playlist");
            }

            // The context comes from the playlist itself, so a detached playlist has none to
            // delete through.
            Entities context = playlist.Context;

            try
            {
                // Only live objects are looked up. GetObjectByKey fetches the instance by its
                // entity key, and DeleteObject only marks it for deletion, so the caller still has
                // to save the context.
                if (playlist.IsObjectAlive)
                {
                    object staleObject = context.GetObjectByKey(playlist.EntityKey);
                    context.DeleteObject(staleObject);
                }
            }
            catch (ObjectNotFoundException)
            {
                //object is already removed, swallow the exception
            }
        }

        public static Playlist CreateNewPlaylist(Entities context, string playlistName, PlaylistType type, AlbumSortingMode sortMode)
        {
            // The playlist is built before the null check, so a null context throws after creation
            // but before anything is added to a context.
            Playlist playlist = CreatePlaylist(0, playlistName, (int)type);
            playlist.AlbumSortingMode = sortMode;

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Adding and then saving at once lets the database assign PKPlaylist.
            // CreateNewPlaylistFile copies that key into each new file row's FKPlaylist.
            context.AddToPlaylist(playlist);

            // New file and thus Playlist must me persisted now.
            context.Save();

            return playlist;
        } 
        #endregion


        #region instance methods

        public PlaylistFile AddFile(long fileKey)
        {
            // The position post-increments: the first call gets 1073741823, the next 1073741824,
            // and so on. The counter belongs to this instance and is never reset, and each row is
            // only added to the context, not saved.
            return PlaylistFile.CreateNewPlaylistFile(this.Context, this, fileKey, position++);            
        }

        public IEnumerable<PlaylistFile> AddFiles(IEnumerable<long> fileKeys)
        {
            // ToList runs every AddFile now and in order, so positions come out consecutive.
            // Without it, rows would be created only when the result was enumerated, and again on
            // each further enumeration.
            return fileKeys.Select(item => AddFile(item)).ToList();
        }        

        /// <summary>
        /// Static, and simply hands the row to PlaylistFile.Delete, so the same deferred-deletion
        /// rules apply.
        /// </summary>
        public static void RemoveFile(PlaylistFile playlistFile)
        {
            PlaylistFile.Delete(playlistFile);
        }

        #endregion

        #region ArtistAlbum accessors

        public PlaylistType PlaylistType
        {
            get
            {
                // The cast is not range checked; a stored number with no matching enum member
                // comes back as that raw value.
                return (PlaylistType)TypeAsNumber;
            }
            set
            {
                TypeAsNumber = (int)value;
            }
        }

        public AlbumSortingMode AlbumSortingMode
        {
            get
            {
                return (AlbumSortingMode)SortingMode;
            }
            set
            {
                SortingMode = (int)value;
            }
        }

        #endregion

        /// <summary>
        /// Runs when the playlist leaves its context: the base removal runs first, then every file
        /// row of this playlist is removed as well.
        /// </summary>
        protected override void OnRemoveDependentEntitiesFromContext(ObjectStateEntry stateEntry)
        {
            base.OnRemoveDependentEntitiesFromContext(stateEntry);
            
            RemovePlaylistFiles();
        }

        private void RemovePlaylistFiles()
        {
            // Queries by PKPlaylist through the playlist's Context and removes each returned row
            // from that context.
            IQueryable<PlaylistFile> files = PlaylistFileByPlaylistKeyQuery.Invoke(this.Context, this.PKPlaylist);
            foreach (PlaylistFile playlistFile in files)
            {
                playlistFile.RemoveFromContext();
            }
        }


        // helper value for files in this playlist being added at the end of the playlist with no preset position until saved to database
        private int position = UnspecifiedPosition;
    }
}
