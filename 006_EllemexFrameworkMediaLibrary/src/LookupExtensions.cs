using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// Provides extension methods for the <see cref="System.Linq.ILookup{TKey,TElement}"/> class.
    /// </summary>
    static class LookupExtensions
    {
        /// <summary>
        /// Retrieves the elements of the lookup of the provided key if that key is not
        /// <c>null</c> and the key is found, otherwise returns the empty enumerable.
        /// </summary>
        /// <typeparam name="TKey">The type of the keys.</typeparam>
        /// <typeparam name="TElement">The type of the elements.</typeparam>
        /// <param name="lookup">The lookup.</param>
        /// <param name="key">The key.</param>
        /// <returns>
        /// The elements of the lookup of the provided key or the empty enumerable
        /// if the key is not present in the lookup or is <c>null</c>.
        /// </returns>
        public static IEnumerable<TElement> TryGetValues<TKey, TElement>(this ILookup<TKey, TElement> lookup, TKey key)
        {
            // The null check on the lookup comes first so a missing lookup yields an empty
            // sequence instead of throwing. A missing key also yields an empty sequence, since
            // nothing is indexed without a matching Contains.
            return ((lookup != null) && lookup.Contains(key)) ? lookup[key] : Enumerable.Empty<TElement>();
        }
    }
}
