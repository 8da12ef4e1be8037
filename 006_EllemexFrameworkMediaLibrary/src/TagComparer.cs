/*
 * Orders Tag objects by their names for sorting, exposing one shared instance through Instance so
 * callers need not create their own comparers.
 */
namespace Ellemex.Framework.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// 比较Tag的大小
    /// </summary>
    internal class TagComparer : IComparer<Tag>
    {
        /// <summary>
        /// Instance cache used by comparing tag
        /// </summary>
        public static TagComparer Instance
        {
            get
            {
                return TagComparer.instance;
            }
        }
        static TagComparer instance = new TagComparer();
        
        /// <summary>
        /// Comparing two tags
        /// </summary>
        public int Compare(Tag x, Tag y)
        {
            // Null tags sort before any non-null tag, and two nulls compare equal.
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                 return 1;
            // Ordinal comparison is case-sensitive by character code, so "Zoo" sorts before
            // "apple"; a null TagName sorts before any string.
            return string.Compare(x.TagName, y.TagName, StringComparison.Ordinal);
        }
    }
}
