/*
 * Advance an enumerator in place: Skip discards and Take collects up to a given count, each
 * stopping early at the sequence end and leaving the enumerator positioned for further calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellemex.Framework.MediaLibrary.Extensions
{
	public static class EnumeratorExtensions
	{
		public static IEnumerator Skip(this IEnumerator self, int numberOfItems)
		{
			if (self == null)
			{
				throw new ArgumentNullException("self");
			}
			for (int i = 0; i < numberOfItems; i++)
			{
				if (!self.MoveNext()) break;
			}
			return self;
		}

		public static IList<T> Take<T>(this IEnumerator<T> self, int numberOfItems)
		{
			if (self == null)
			{
				throw new ArgumentNullException("self");
			}
			// A negative count makes this List constructor throw.
			var items = new List<T>(numberOfItems);
			for (int i = 0; i < numberOfItems; i++)
			{
				if (!self.MoveNext()) break;
				items.Add(self.Current);
			}
			return items;
		}
	}
}
