namespace Ellemex.Chameleon.Engine.TreeNodes
{
	/// <summary>
	/// Couldn't create GenericTreeNode object due to any attribute values
	/// </summary>
	public class AttributeValueException : TreeException
	{
		/// <summary>
        /// Gets attribute which caused the error
        /// </summary>
		public string Attribute { get; protected set; }

        /// <summary>
        /// Gets user-specified attribute value which caused the error
        /// </summary>
		public string Value { get; protected set; }

		/// <summary>
		/// Initializes new instance
		/// </summary>
		public AttributeValueException(string message, string attr, string value) : this(message, attr, value, null) { }

		/// <summary>
		/// Initializes new instance
		/// </summary>
		public AttributeValueException(string message, string attr, string value, System.Exception inner) : base(message, inner)
		{
			// Both may be null; the message built by ExceptionSource substitutes "<null>" for
			// display, but these properties keep the raw values.
			Attribute = attr;
			Value = value;
		}
	}
}
