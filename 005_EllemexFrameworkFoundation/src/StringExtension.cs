/*
 * Replaces each [name] placeholder in a format string with a value looked up by that name. The
 * value comes from a dictionary, from key/value pairs, or from an object's public properties read
 * by reflection. Every public overload wraps its source in an IStringLookup and calls the one
 * private NamedFormat. The NamedFormat overloads run in strict mode and throw on an unclosed
 * bracket or a missing key, while TryNamedFormat returns null instead. For example, "Hi [name]!"
 * with name=Bob gives "Hi Bob!".
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Ellemex.Framework.Foundation 
{
    public static class StringExtension
    {
        ///<summary>Format item start sequence</summary>
		private const char groupStartSequence = '[';
		///<summary>Length of the format item start sequence</summary>
        private const int groupStartSequenceLength = 1;
    	///<summary>Format item end sequence</summary>
		private const char groupEndSequence = ']';
    	///<summary>Length of the format item end sequence</summary>
        private const int groupEndSequenceLength = 1;
        /// <summary>
        /// Common lookup contract, so the formatter works the same way over dictionaries and over
        /// object properties.
        /// </summary>
        private interface IStringLookup
        {
            bool TryLookup(string key, out string value);
        }

        private class StringDictionaryLookup : IStringLookup
        {
            private Dictionary<string, string> dict;

            public StringDictionaryLookup(Dictionary<string, string> dict)
            {
                this.dict = dict;
            }

            public bool TryLookup(string key, out string value)
            {
                return dict.TryGetValue(key, out value);
            }
        }

        private class ReflectionLookup : IStringLookup
        {
            private object obj;

            public ReflectionLookup(object obj)
            {
                this.obj = obj;
            }

            /// <summary>
            /// Finds a public property by its exact name and returns the text of its value. An
            /// unknown name yields false and an empty string.
            /// </summary>
            public bool TryLookup(string key, out string value)
            {
                var prop = obj.GetType().GetProperty(key);
                bool success = prop != null;
                value = success ? prop.GetValue(obj, null).ToString() : "";
                return success;
            }
        }

        /// <summary>
        /// Scans left to right. Text before each '[' is copied, the text up to the next ']' is the
        /// key, and the key's looked-up value is appended. There is no escaping, so any '[' opens a
        /// placeholder: "[a[b]" uses the key "a[b".
        /// </summary>
        private static string NamedFormat(string format, IStringLookup lookup, bool strict)
        {
            if (format == null)
            {
                if (strict) throw new ArgumentNullException("format"); else return null;
            }
                        
            StringBuilder builder = new StringBuilder();
            int argNumber = 0;
            int copyIndex = 0;
            while (copyIndex < format.Length)
            {
                int holderStart = format.IndexOf(groupStartSequence, copyIndex);

                // No more holders, copy the balance and stop
                if (holderStart < 0) break;

                int holderEnd = format.IndexOf(groupEndSequence, holderStart);
               
                // The bracket isn't closing, reject
                if (holderEnd < 0)
                    if (strict) throw new FormatException("Format item #" + argNumber + " not closed");
                    else return null;
                
                // Something before holder, copy it over
                builder.Append(format.Substring(copyIndex, holderStart - copyIndex));
                // Moves past the closing bracket before the lookup, so the next search starts
                // after this placeholder.
                copyIndex = holderEnd + groupEndSequenceLength;

                // Extract lookup key
                var lookupKey = format.Substring(holderStart + groupStartSequenceLength, holderEnd - holderStart - groupStartSequenceLength);
                string value;

                // A null value counts as missing, so a dictionary entry mapped to null fails the
                // same way as an absent key.
                if (!lookup.TryLookup(lookupKey, out value) || value == null)
                {
                    if (strict) throw new FormatException("Format item #" + argNumber + " invalid");
                    else return null;
                }

                builder.Append(value);
                // Counts the placeholders already substituted, which gives the zero-based item
                // number used in error messages.
                argNumber++;
            }

            // Copies any text after the last placeholder, for example the "!" in "Hi [name]!".
            if (copyIndex < format.Length)
                builder.Append(format.Substring(copyIndex));

            return builder.ToString();
        }

        public static string NamedFormat(this string format, object source)
        {
            return NamedFormat(format, new ReflectionLookup(source), true);
        }

        public static string NamedFormat(this string format, Dictionary<string, string> dict)
        {
            return NamedFormat(format, new StringDictionaryLookup(dict), true);
        }

        public static string NamedFormat(this string format, params string[] args)
        {
            // Arguments alternate key, value: ("a","1","b","2") builds {a:1, b:2}. A repeated key
            // makes Dictionary.Add throw.
            if (args.Length % 2 == 1) throw new ArgumentException("Number of format arguments must be even");
            var dict = new Dictionary<string, string>(args.Length / 2);

            for (int i = 0; i < args.Length / 2; i++)
                dict.Add(args[2 * i], args[2 * i + 1]);

            return NamedFormat(format, new StringDictionaryLookup(dict), true);
        }

        public static string NamedFormat(this string format, params KeyValuePair<string, string>[] entries)
        {
            var tableToUse = new Dictionary<string, string>(entries.Length);
            foreach (var entry in entries)
                tableToUse.Add(entry.Key, entry.Value);

            return NamedFormat(format, new StringDictionaryLookup(tableToUse), true);
        }

        /// <summary>
        /// Non-strict form: returns null instead of throwing when the format is null, a bracket is
        /// unclosed, or a key is missing.
        /// </summary>
        public static string TryNamedFormat(this string format, Dictionary<string, string> dict)
        {
            return NamedFormat(format, new StringDictionaryLookup(dict), false);
        }
    }
}
