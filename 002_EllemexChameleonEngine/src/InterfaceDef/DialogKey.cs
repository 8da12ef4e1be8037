/*
 * Wraps a string as a dialog identifier with value equality, so two keys built from equal strings
 * match as dictionary keys.
 */
namespace Ellemex.Chameleon.Engine.InterfaceDef
{
    public class DialogKey
    {
        private string key;

        public DialogKey(string key)
        {
            this.key = key;
        }

        public override string ToString()
        {
            return key.ToString();
        }

        public override bool Equals(object obj)
        {
            DialogKey other = obj as DialogKey;

            if (other != null)
                return Equals(this.key, other.key);
            else
                return false;
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0, matching Equals, which treats two null keys as equal.
            if (key == null)
                return 0;
            else
                return key.GetHashCode();
        }
    }
}
