using System;
using System.Collections.Generic;

namespace Ellemex.Framework.Foundation
{
    /// <summary>
    /// Counts nested holders per key across all instances of T; only the first holder gets Owns
    /// true. The count must reach zero through Dispose for the key to be released.
    /// </summary>
    public class RecursiveLocker<T> : IDisposable
    {
        private static object mutex = new object();
        private static Dictionary<T, int> registry = new Dictionary<T, int>();

        private T theT;

        public RecursiveLocker(T t)
        {
            theT = t;
            lock (mutex)
            {
                Owns = !registry.ContainsKey(theT);
                if (Owns) registry[theT] = 0;
                registry[theT]++;
            }
        }

        public RecursiveLocker<T> Duplicate()
        {
            return new RecursiveLocker<T>(theT);
        }

        public void Dispose()
        {
            lock (mutex)
            { 
                // Every instance decrements, owner or not, so each constructed locker must be
                // disposed exactly once.
                if ((--registry[theT]) == 0) registry.Remove(theT);
            }
        }

        public bool Owns { get; private set;}
    }
}
