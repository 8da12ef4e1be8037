using System;
using System.IO;
using System.Linq;

namespace Ellemex.Framework.MediaLibrary.Extensions
{
	public static class StringExtensions
	{
		/// <summary>
		/// Converts null or empty values to the specified fallback value.
		/// </summary>
		/// <param name="value">The value to be checked for null or empty.</param>
		/// <param name="fallback">The value to return if value is null or empty.</param>
		public static string OrFallback(this string value, string fallback)
		{
			if (String.IsNullOrEmpty(value)) return fallback;
			return value;
		}

		/// <summary>
		/// Converts null values to an empty string.
		/// </summary>
		/// <param name="value">The value to be checked for null.</param>
		public static string OrFallback(this string value)
		{
			// Null and empty both become an empty string, since the two-argument overload treats
			// them alike.
			return value.OrFallback(String.Empty);
		}


		/// <summary>
		/// Removes any trailing directory separators.
		/// </summary>
		public static string RemoveTrailingDirectorySeparator(this string path)
		{
			// Empty counts as missing here, so an empty path throws ArgumentNullException rather
			// than returning empty.
			if (String.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			return path.TrimEnd(Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Removes any trailing alt directory separators.
		/// </summary>
		public static string RemoveTrailingAltDirectorySeparator(this string path)
		{
			if (String.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			return path.TrimEnd(Path.AltDirectorySeparatorChar);
		}

		/// <summary>
		/// Removes any trailing directory and alt directory separators.
		/// </summary>
		public static string RemoveAnyTrailingDirectorySeparator(this string path)
		{
			if (String.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
			return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}


		/// <summary>
		/// Adds a trailing directory separator. Existing trailing separators are replaced by a single one.
		/// </summary>
		public static string AddTrailingDirectorySeparator(this string path)
		{
			// Null throws but empty returns empty, so no lone separator is ever produced from an
			// empty path.
			if (path == null) throw new ArgumentNullException("path");
			if (String.IsNullOrEmpty(path)) return String.Empty;

			// Only primary separators are trimmed first, e.g. "C:\a\\" becomes "C:\a\" while
			// "C:\a/" becomes "C:\a/\".
			return path.RemoveTrailingDirectorySeparator() + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Adds a trailing alt directory separator. Existing trailing alt separators are replaced by a single one.
		/// </summary>
		public static string AddTrailingAltDirectorySeparator(this string path)
		{
			if (path == null) throw new ArgumentNullException("path");
			if (String.IsNullOrEmpty(path)) return String.Empty;

			return path.RemoveTrailingAltDirectorySeparator() + Path.AltDirectorySeparatorChar;
		}


		/// <summary>
		/// Determines if path has any trailing directory separator.
		/// </summary>
		public static bool HasAnyTrailingDirectorySeparator(this string path)
		{
			if (path == null) throw new ArgumentNullException("path");
			// An empty path yields the default char, which matches neither separator, so the
			// result is false.
			var lastChar = path.LastOrDefault();
			return (lastChar == Path.DirectorySeparatorChar || lastChar == Path.AltDirectorySeparatorChar);
		}

		#region folder

		/// <summary>
		/// Normalizes the folder path name. The folder must be an absolute path with a drive letter.
		/// Replaces DirectorySeparatorChar with AltDirectorySeparatorChar and adds a missing trailing separator.
		/// </summary>
		private static string NormalizeFolder(this string folder)
		{
			// Mixed separators are unified and a trailing one appended, so "C:\ab" does not count
			// as inside "C:\a".
			return folder
				.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
				.AddTrailingAltDirectorySeparator();
		}
			
		/// <summary>
		/// Determines if path is inside folder. Both paths must be absolute and must start with a drive letter (e.g. C:\...).
		/// When using long paths like \\?\C:\... make sure that the paths have all the same format.
		/// </summary>
		public static bool IsInsideFolder(this string self, string folder)
		{
			if (self == null) throw new ArgumentNullException("self");
			if (folder == null) throw new ArgumentNullException("folder");
			// Both sides get a trailing separator, so a folder counts as inside itself: "C:\a" is
			// inside "C:/a/".
			return self.NormalizeFolder().StartsWith(folder.NormalizeFolder(), StringComparison.OrdinalIgnoreCase);
		}

		#endregion
	}
}
