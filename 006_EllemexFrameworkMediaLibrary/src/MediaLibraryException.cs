/*
 * Exception type for the media library with the usual constructor set; the protected serialization
 * constructor lets instances be rebuilt when deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Ellemex.Framework.MediaLibrary
{
	[Serializable]
	public class MediaLibraryException : Exception
	{
		public MediaLibraryException()
		{
		}

		public MediaLibraryException(string message)
			: base(message)
		{
		}

    public MediaLibraryException(string message, Exception inner)
      : base(message, inner)
    {
    }

		protected MediaLibraryException(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{
		}
	}
}
