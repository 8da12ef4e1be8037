/*
 * Keeps every open dialog, mapping a freshly generated DialogKey to the ElementRegistry built for
 * that dialog. RegisterDialog turns a name hint into a numbered name, stores the registry under
 * the new key, passes the key to the factory and tells the root it opened. UnregisterDialog does
 * the reverse and tells the root it closed. A key must be registered before GetElementRegistry or
 * UnregisterDialog can use it.
 */
using System;
using System.Collections.Generic;
using Ellemex.Chameleon.Engine.InterfaceDef;

namespace Ellemex.Chameleon.Engine
{
    class DialogRegistry
    {
        private Dictionary<String, int> LastAllocatedNumber = new Dictionary<string, int>();
        private Dictionary<DialogKey, ElementRegistry> K2R = new Dictionary<DialogKey, ElementRegistry>();

        /// <summary>
        /// Each hint has its own counter starting at 1: "license" gives "license1", then
        /// "license2". Counters never reset, so a name is not handed out again after its dialog is
        /// unregistered.
        /// </summary>
        private String GetNextName(String rawName)
        {
            if (!LastAllocatedNumber.ContainsKey(rawName))
            {
                LastAllocatedNumber.Add(rawName, 0);
            }
            LastAllocatedNumber[rawName] = LastAllocatedNumber[rawName] + 1;
            return rawName + LastAllocatedNumber[rawName];
        }

        internal void RegisterDialog(String nameHint, ElementRegistry registry, TreeNodes.Factory factory)
        {
            DialogKey key = new DialogKey(GetNextName(nameHint));
            // Different hints can still produce the same string, for example hint "a" on its
            // eleventh call and hint "a1" on its first both give "a11". If the key is already
            // taken, this throws rather than replacing the existing registry.
            if (K2R.ContainsKey(key))
            {
                throw new Exception("Internal error: cannot allocate new name");
            }
            K2R.Add(key, registry);
            // The factory is the only way the caller learns the new key, so it is set only after
            // the entry is stored.
            factory.Key = key;
            registry.root.NotifyOpened();
        }

        internal ElementRegistry GetElementRegistry(DialogKey key)
        {
            if (!K2R.ContainsKey(key))
            {
                throw new ArgumentException("dialog `" + key + "' not registered", "key");
            }
            return K2R[key];
        }

        internal void UnregisterDialog(DialogKey key)
        {
            // An unknown key throws ArgumentException here, before anything is removed or
            // notified.
            ElementRegistry registry = GetElementRegistry(key);
            K2R.Remove(key);
            registry.root.NotifyClosed();
        }

    }
}
