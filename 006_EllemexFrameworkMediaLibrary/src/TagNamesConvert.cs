/*
 * Converts between a list of tag names and one semicolon-separated string, and acts as a metadata
 * value converter that turns such a string into names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.Framework.SmmBasics;

namespace Ellemex.Framework.MediaLibrary
{
    class TagNamesConvert : IMetadataValueConverter
    {
        internal static char[] splitters = new char[] { ';' };
        public static string Join(IEnumerable<string> tagNames)
        {
            // Names are joined without escaping, so a name containing ';' comes back from Split as
            // two names.
            return string.Join(";", tagNames);
        }

        public static string Join(IEnumerable<Tag> tags)
        {
            return TagNamesConvert.Join(tags.Select(tag => tag.TagName));
        }

        public static IEnumerable<string> Split(string tagNames)
        {
            // A null input gives an empty list; each piece is trimmed and empty ones dropped, so
            // "a; b;;c " yields a, b and c. The result is evaluated lazily.
            IEnumerable<string> resultTags = tagNames == null ? new List<string>() : tagNames.Split(TagNamesConvert.splitters).Select(tagName => !string.IsNullOrEmpty(tagName)? tagName.Trim() : "");
            resultTags = resultTags.Where(tagName => !string.IsNullOrEmpty(tagName));
            return resultTags;
        }

        public object Convert(object value)
        {
            string tagNames = value as string;
            // Non-string values and empty strings both give an empty list.
            var tagNameArray = string.IsNullOrEmpty(tagNames) ? new List<string>() : TagNamesConvert.Split(tagNames);
            return tagNameArray;
        }
    }
}
