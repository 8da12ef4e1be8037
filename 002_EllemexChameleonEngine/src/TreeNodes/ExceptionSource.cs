/*
 * Helpers that always throw: attribute errors become an AttributeValueException whose message
 * quotes value and attribute (null shown as `<null>'), and internal errors become an
 * InternalException.
 */
using System;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	public class ExceptionSource
	{
		public void ThrowAttributeValueWrong(string message, string attr, string value, Exception inner)
		{
			throw new AttributeValueException("Wrong value `" + ((value == null) ? "<null>" : value) + "' for attribute `" + ((attr == null) ? "<null>" : attr) + "': " + message, attr, value, inner);
		}

		public void ThrowAttributeValueWrong(string message, string attr, string value)
		{
			ThrowAttributeValueWrong(message, attr, value, null);
		}

		public void ThrowInternalException(string message)
		{
			ThrowInternalException(message, null);
		}

		public void ThrowInternalException(string message, Exception inner)
		{
			throw new InternalException(message, inner);
		}
	}
}
