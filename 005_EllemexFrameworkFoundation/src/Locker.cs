/*
 * Hands out non-blocking, try-once claims on a key. A constructor either registers a free key and
 * owns it, or finds it taken and gets Owns false; Dispose releases only an owned claim.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellemex.Framework.Foundation
{
    /// <summary>
    /// This class allocates short non-recursive locks on shared resources of type T
    /// </summary>
    internal class Locker<T> : IDisposable
    {
        /// <summary>
        /// Static, so every Locker of the same T shares this lock and the registry below.
        /// </summary>
        private static object mutex = new object();
        private static HashSet<T> registry = new HashSet<T>();

        private T key;

        public Locker(T key)
        {
            this.key = key;
            lock (mutex)
            {
                Owns = !registry.Contains(key);
                if (Owns) registry.Add(key);
            }
        }

        public void Dispose()
        {
            if (!Owns) return;
            lock (mutex)
            {
                registry.Remove(key);
            }
        }

        public bool Owns { get; private set;}
    }
}
