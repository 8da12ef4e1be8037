/*
 * A lookup from ElementKey to an element of type T. It accepts each key only once and throws
 * ArgumentException for an unknown key instead of returning null.
 */
using System;
using System.Collections.Generic;
using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine
{
    class DictionaryWrapper<T>
        where T : class
    {
        private Dictionary<ElementKey, T> K2T = new Dictionary<ElementKey, T>();

        internal void RegisterElement(ElementKey ekey, T t)
        {
            // Registering the same key a second time throws, and the first entry is kept.
            if (K2T.ContainsKey(ekey))
            {
                throw new ArgumentException("element `" + ekey + "' already registered", "key");
            }
            K2T.Add(ekey, t);
        }

        internal T FindElement(ElementKey ekey)
        {
            if (!K2T.ContainsKey(ekey))
            {
                throw new ArgumentException("element `" + ekey + "' not registered", "key");
            }
            return K2T[ekey];
        }
    }
}
