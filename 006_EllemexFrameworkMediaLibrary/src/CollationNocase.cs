/*
 * Registers a SQLite collation named NOCASE that compares text ignoring case, under the culture
 * current when the class is first used, and sorts null or empty strings after all non-empty ones.
 */
using System.Data.SQLite;
using System.Globalization;

namespace Ellemex.Framework.MediaLibrary
{
    [SQLiteFunction(FuncType = FunctionType.Collation, Name = "NOCASE")]
    public class CollationNoCase : SQLiteFunction
    {
        private static readonly CultureInfo culture = CultureInfo.CurrentCulture;

        public override int Compare(string param1, string param2)
        {
            // Null and empty strings count as equal to each other; comparing "" with "a" gives 1.
            if (string.IsNullOrEmpty(param1))
            {
                if (!string.IsNullOrEmpty(param2))
                {
                    return 1;
                }
                return 0;
            }
            if (string.IsNullOrEmpty(param2))
            {
                return -1;
            }
            return string.Compare(param1, param2, true, culture);
        }
    }
}
