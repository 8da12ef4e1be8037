/*
 * Adds a SQLite scalar function CHARINDEX(needle, haystack[, start]) that returns the 1-based
 * position of the first argument within the second, or 0 when it is absent. Whether case matters
 * depends on the collation in force for the call.
 */
using System;
using System.Globalization;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Framework.MediaLibrary
{
    [SQLiteFunction(Arguments = 2, FuncType = FunctionType.Scalar, Name = "CHARINDEX")]
    [SQLiteFunction(Arguments = 3, FuncType = FunctionType.Scalar, Name = "CHARINDEX")]
    public class FunctionCharIndex : SQLiteFunctionEx
    {
        public override object Invoke(object[] args)
        {
            // Asks the active collation whether "a" and "A" are equal; if they are, the search
            // ignores case.
            bool caseInsensitive = GetCollationSequence().Compare("a", "A") == 0;
            StringComparison stringComparison = caseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;

            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            switch (args.Length)
            {
                case 2:
                    // IndexOf gives -1 when not found, so the result is 0; finding "b" in "abc"
                    // gives 1 + 1 = 2.
                    return args[1].ToString().IndexOf(args[0].ToString(), stringComparison) + 1;

                case 3:
                    // The third argument is a 1-based start position, as the result is; one below 1
                    // starts at the first character.
                    return args[1].ToString().IndexOf(args[0].ToString(), Math.Max(Convert.ToInt32(args[2], CultureInfo.InvariantCulture) - 1, 0), stringComparison) + 1;

                default:
                    throw new ArgumentException("Invalid number of arguments");
            }
        }
    }
}
