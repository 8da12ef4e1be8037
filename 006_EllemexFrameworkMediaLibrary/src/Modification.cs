namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// A property's value before and after a change.
    /// </summary>
    public class Modification
    {
        public Modification(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
