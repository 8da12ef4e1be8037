using System;

namespace Ellemex.Framework.Toolkit
{
    public class FrameworkException : Exception
    {
        public FrameworkException(string message) : base(message) { }

        public FrameworkException(string message, Exception inner) : base(message, inner) { }
    }
}
