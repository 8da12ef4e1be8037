/*
 * String-backed identifier for an element within a dialog, with value equality and a hash that
 * agrees with it. Clone returns a new instance that wraps the same string and so is equal to the
 * original.
 */
namespace Ellemex.Chameleon.Engine.InterfaceDef
{
    public class ElementKey
    {
        private string key;

        public ElementKey(string key)
        {
            this.key = key;
        }

        public override string ToString()
        {
            return key.ToString();
        }

        public override bool Equals(object obj)
        {
            ElementKey other = obj as ElementKey;

            // Static object.Equals treats two null keys as equal and otherwise compares the
            // strings by value.
            if (other != null)
                return Equals(this.key, other.key);
            else
                return false;
        }

        public override int GetHashCode()
        {
            // All null-keyed instances are equal, so they share one hash.
            if (key == null)
                return 0;
            else
                return key.GetHashCode();
        }

        public ElementKey Clone()
        {
            return new ElementKey(this.key);
        }
    }
}
