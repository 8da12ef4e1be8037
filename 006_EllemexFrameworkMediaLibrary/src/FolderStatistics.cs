/*
 * Aggregates per-folder media statistics from grouped view rows. Evaluate sums item counts per
 * media kind, then computes the edited-picture, playlist and slideshow flags only when the
 * matching kind is present; otherwise those flags keep their previous values. The playlist and
 * slideshow checks join playlist or slideshow files to files to find the folders they use, then
 * test whether any row's folder is among them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.Framework.SmmContracts.MediaLibrary;

namespace Ellemex.Framework.MediaLibrary
{
	internal class FolderStatistics : IReadOnlyFolderStatistics
	{
		private readonly MediaLibrary mediaLibrary;

		public FolderStatistics(MediaLibrary mediaLibrary)
		{
			this.mediaLibrary = mediaLibrary;
		}

		public long MediaCount
		{
			// Derived total, e.g. 10 pictures, 4 songs and 1 video give 15.
			get { return (PictureCount + MusicCount + VideoCount); }
		}

		public long PictureCount { get; set; }
		public long MusicCount { get; set; }
		public long VideoCount { get; set; }

		public bool IsUsedByPlaylist { get; set; }
		public bool IsUsedBySlideshow { get; set; }

		public bool HasEditedPictures { get; set; }

		public void Evaluate(IEnumerable<FileGroupedByMediaKindView> items)
		{
			PictureCount = GetMediaKindCount(items, MediaLibrary.MediaKindPictureString);
			MusicCount = GetMediaKindCount(items, MediaLibrary.MediaKindMusicString);
			VideoCount = GetMediaKindCount(items, MediaLibrary.MediaKindVideoString);

			if (PictureCount > 0)
			{
				HasEditedPictures = GetHasEditedPictures(items);
			}

			if (MusicCount > 0)
			{
				IsUsedByPlaylist = GetIsUsedByPlaylist(items);
			}

			// Slideshow use is checked for pictures or videos, so a folder with only music leaves
			// IsUsedBySlideshow unchanged.
			if (PictureCount > 0 || VideoCount > 0)
			{
				IsUsedBySlideshow = GetIsUsedBySlideshow(items);
			}
		}

		private bool GetIsUsedBySlideshow(IEnumerable<FileGroupedByMediaKindView> items)
		{
			// Uses the instance's entities, whereas the static playlist check reads
			// MediaLibrary.ActiveContext.
			var photoAlbumItemEntitySet = mediaLibrary.Entities.SlideshowFile;
			var mediaFileEntitySet = mediaLibrary.Entities.File;

			// Contains only the folders which are used for slideshow items
			var folderIsForSlideshowItem = photoAlbumItemEntitySet
				.Join(mediaFileEntitySet,
					slideshowFile => slideshowFile.FKFile,
					file => file.PKFile,
					(slideshowFile, file) => new { FKFolder = file.FKFolder })
				.Distinct();

			// Matches each row's PKFolder against the distinct folder keys; Any returns true at
			// the first match and false for empty input.
			var isUsedBySlideshow = items
				.Join(folderIsForSlideshowItem,
					item => item.PKFolder,
					folderKey => folderKey.FKFolder,
					(item, folderKey) => item);
			return isUsedBySlideshow.Any();
		}

		private static bool GetIsUsedByPlaylist(IEnumerable<FileGroupedByMediaKindView> items)
		{
			var context = MediaLibrary.ActiveContext;

			var playlistItemEntitySet = context.PlaylistFile;
			var mediaFileEntitySet = context.File;

			// Contains only the folders which are used for playlist items
			var folderIsForPlaylistItem = playlistItemEntitySet
				.Join(mediaFileEntitySet,
					playlistFile => playlistFile.FKFile,
					file => file.PKFile,
					(playlistFile, file) => new { FKFolder = file.FKFolder })
				.Distinct();

			var isUsedByPlaylist = items
				.Join(folderIsForPlaylistItem,
					item => item.PKFolder,
					folderKey => folderKey.FKFolder,
					(item, folderKey) => item);
			return isUsedByPlaylist.Any();
		}

		private static bool GetHasEditedPictures(IEnumerable<FileGroupedByMediaKindView> items)
		{
			// True if any picture row has a nonzero IsEdited value.
			return items.Any(item => (String.Equals(item.MediaKindString, MediaLibrary.MediaKindPictureString) && (item.IsEdited != 0)));
		}

		private static long GetMediaKindCount(IEnumerable<FileGroupedByMediaKindView> items, string mediaKindString)
		{
			// Media kind names match case-insensitively, and the ItemCount of all matching rows is
			// summed; no match gives 0.
			return items
				.Where(item => item.MediaKindString.Equals(mediaKindString, StringComparison.OrdinalIgnoreCase))
				.Select(item => item.ItemCount)
				.Sum();
		}
	}
}
