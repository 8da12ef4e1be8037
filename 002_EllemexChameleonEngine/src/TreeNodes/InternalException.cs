namespace Ellemex.Chameleon.Engine.TreeNodes
{
	/// <summary>
	/// Indicate internal error caused by invalid arguments passed to function
	/// </summary>
	public class InternalException : TreeException
	{
		/// <summary>
		/// Initializes new instance
		/// </summary>
		public InternalException(string message) : base("Internal tree exception: " + message) { }

		/// <summary>
		/// The prefix is added here, so callers pass only the specific detail.
		/// </summary>
		public InternalException(string message, System.Exception inner) : base("Internal tree exception: " + message, inner) { }
	}
}
