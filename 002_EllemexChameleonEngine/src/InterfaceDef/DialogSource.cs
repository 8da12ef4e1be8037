/*
 * Holds a dialog's XML text and compares two sources by that text.
 */
namespace Ellemex.Chameleon.Engine.InterfaceDef
{
    public class DialogSource
    {
        public string Xml { get; private set; }

        public DialogSource(string xml)
        {
            Xml = xml;
        }

        public override bool Equals(object obj)
        {
            DialogSource other = obj as DialogSource;

            // Static object.Equals makes two null texts equal and otherwise compares the strings
            // by value.
            if (other != null)
                return Equals(this.Xml, other.Xml);
            else
                return false;
        }

        public override int GetHashCode()
        {
            if (Xml == null)
                return base.GetHashCode();
            else
                return Xml.GetHashCode();
        }
    }
}
