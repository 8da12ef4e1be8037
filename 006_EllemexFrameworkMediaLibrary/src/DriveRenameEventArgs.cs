/*
 * Carries a renamed Drive with its names before and after the change, set once by the constructor
 * and read-only afterwards, for DriveRenaming.
 */
using System;

namespace Ellemex.Framework.MediaLibrary
{
    public class DriveRenameEventArgs : EventArgs
    {
        public DriveRenameEventArgs(Drive entity, string oldName, string newName)
        {
            this.Entity = entity;
            this.OldName = oldName;
            this.NewName = newName;
        }

        public Drive Entity { get; private set; }
        public string OldName { get; private set; }
        public string NewName { get; private set; }
    }
}
