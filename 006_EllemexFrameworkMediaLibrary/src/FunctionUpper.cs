/*
 * Replaces SQLite's one-argument UPPER so that text is upper-cased with the .NET current culture
 * instead of the engine's own rules, and SQL NULL passes through unchanged.
 */
using System;
using System.Globalization;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.Framework.MediaLibrary
{
    [SQLiteFunction(Arguments = 1, FuncType=FunctionType.Scalar, Name="UPPER")]
    public class FunctionUpper : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args == null) 
            {
                throw new ArgumentNullException("args");
            }

            if (args.Length != 1)
            {
                throw new ArgumentException("Invalid number of arguments");
            }

            // SQL NULL stays NULL.
            if (args[0] is DBNull)
            {
                return args[0];
            }

            // Non-text values go through ToString first, so the integer 12 returns the string
            // "12".
            return args[0].ToString().ToUpper(CultureInfo.CurrentCulture);
        }
    }
}
