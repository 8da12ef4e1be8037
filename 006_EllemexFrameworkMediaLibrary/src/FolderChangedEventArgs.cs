/*
 * Event payload that pairs a Folder with the kind of change made to it; both properties can still
 * be reassigned after construction.
 */
using System;

namespace Ellemex.Framework.MediaLibrary
{
    public class FolderChangedEventArgs : EventArgs
    {
        public FolderChangedEventArgs(Folder entity, FolderChangedType changedType) {
            this.Folder = entity;
            this.ChangedType = changedType;
        }

        public Folder Folder { get; set; }
        public FolderChangedType ChangedType { get; set; }
    }
}
