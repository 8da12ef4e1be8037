/*
 * Counts nested claims on a key in a static table shared by every RecursiveLocker of the same T.
 * Only the claim that finds the key free gets Owns true, and every Dispose subtracts one from the
 * count.
 */
using System;
using System.Collections.Generic;

namespace Ellemex.Framework.Foundation
{
    public class RecursiveLocker<T> : IDisposable
    {
        private static object mutex = new object();
        private static Dictionary<T, int> registry = new Dictionary<T, int>();

        private T key;

        public RecursiveLocker(T key)
        {
            this.key = key;
            lock (mutex)
            {
                Owns = !registry.ContainsKey(key);
                if (Owns) registry[key] = 0;
                registry[key]++;
            }
        }

        /// <summary>
        /// Adds a further claim on the same key, which raises the count and has Owns false.
        /// </summary>
        public RecursiveLocker<T> Duplicate()
        {
            return new RecursiveLocker<T>(key);
        }

        public void Dispose()
        {
            lock (mutex)
            { 
                // Example: an owner plus one duplicate gives a count of 2. The first Dispose
                // leaves 1, and the second removes the key so it is free again.
                if ((--registry[key]) == 0) registry.Remove(key);
            }
        }

        public bool Owns { get; private set;}
    }
}
