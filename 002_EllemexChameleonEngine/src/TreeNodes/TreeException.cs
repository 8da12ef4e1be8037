/*
 * Thrown for tree errors such as a missing adder or wrong dialog state.
 */
using System;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	public class TreeException : Exception
	{
		public TreeException(string message) : base(message) { }
		public TreeException(string message, Exception inner) : base(message, inner) { }
	}
}
