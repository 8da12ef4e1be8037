/*
 * Event data for a file rename, holding the File entity with its old and new names, set once by
 * the constructor.
 */
using System;

namespace Ellemex.Framework.MediaLibrary
{
	public class FileRenameEventArgs : EventArgs
	{
		public FileRenameEventArgs(File entity, string oldName, string newName)
		{
			Entity = entity;
			OldName = oldName;
			NewName = newName;
		}

		public File Entity { get; private set; }
		public string OldName { get; private set; }
		public string NewName { get; private set; }
	} 
}
