/*
 * Event data pairing a SupersedeDetectionResult with the MediaLibrary it applies to; both are
 * fixed at construction.
 */
using System;

namespace Ellemex.Framework.MediaLibrary.FolderManagement
{
	public class IndexedFoldersChangedEventArgs : EventArgs
	{
		public IndexedFoldersChangedEventArgs(SupersedeDetectionResult result, MediaLibrary mediaLibrary)
		{
			Result = result;
			MediaLibrary = mediaLibrary;
		}

		public SupersedeDetectionResult Result { get; private set; }

		public MediaLibrary MediaLibrary { get; private set; }
	}
}
