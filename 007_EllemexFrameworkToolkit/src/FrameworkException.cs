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
