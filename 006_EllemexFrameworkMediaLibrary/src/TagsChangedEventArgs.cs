/*
 * Event payloads for tag changes: TagsChangedEventArgs carries added and deleted tags,
 * TagKeyListChangedEventArgs a sorted list of int arrays keyed by int. Constructors are internal,
 * so only this assembly can raise them, and the properties cannot be reassigned afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Ellemex.Framework.MediaLibrary
{
    public class TagsChangedEventArgs : EventArgs
    {
        internal TagsChangedEventArgs(IEnumerable<Tag> addedTags, IEnumerable<Tag> deletedTags)
        {
            this.Added   = addedTags;
            this.Deleted = deletedTags;
        }

        public IEnumerable<Tag> Added { get; private set; }
        public IEnumerable<Tag> Deleted { get; private set; }
    }

    // ----------------------------------------------------

    public class TagKeyListChangedEventArgs : EventArgs
    {
        internal TagKeyListChangedEventArgs(SortedList<int, int[]> changedEntry)
        {
            this.ChangedEntry = changedEntry;
        }

        public SortedList<int, int[]> ChangedEntry { get; private set; }
    }

}
