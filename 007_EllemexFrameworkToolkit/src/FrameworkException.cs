using System;

namespace Ellemex.Framework.Toolkit
{
    public class FrameworkException : Exception
    {
        public FrameworkException(string message) : base(message) { }

        public FrameworkException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// A misuse of the framework that the program cannot recover from.
    /// </summary>
    public class FatalFrameworkException : FrameworkException
    {
        public FatalFrameworkException(string message) : base(message) { }
    }

    /// <summary>
    /// Ends the start quietly, without the startup failure report.
    /// </summary>
    public class ImmediateExitException : FrameworkException
    {
        public ImmediateExitException(string message) : base(message) { }
    }
}

namespace Ellemex.Framework.Toolkit
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// An error of the file system or of a device, not of the program.
        /// </summary>
        public static bool IsIORelatedException(this System.Exception e)
        {
            return e is System.IO.IOException || e is System.UnauthorizedAccessException;
        }

        public static bool IsComException(this System.Exception e)
        {
            return e is System.Runtime.InteropServices.COMException;
        }
    }
}

namespace Ellemex.Framework.Toolkit.Annotations
{
    /// <summary>
    /// Marks a value that may be null.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class CanBeNullAttribute : System.Attribute
    {
    }
}
