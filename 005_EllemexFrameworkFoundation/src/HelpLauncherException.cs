/*
 * Reports a failed help launch as a framework exception that carries an error code and a reason
 * category.
 */
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Foundation
{
    public class HelpLauncherException : FrameworkException
    {
        public enum Reason
        {
            HelpFileNotFound,
            InternalError
        }

        public readonly Reason reason;
        public readonly string ErrorCode;

        /// <summary>
        /// The message goes to the base class, and the code and reason are stored as given.
        /// </summary>
        public HelpLauncherException(string message, string errorCode, Reason reason)
            : base(message)
        {
            this.ErrorCode = errorCode;
            this.reason = reason;
        }
    }
}
