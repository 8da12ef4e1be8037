/*
 * Notifications a dialog sends back, each naming its DialogKey: button, action, attribute and link
 * events, close requests, and open, close, acquire and yield changes. Every one returns a bool to
 * the caller.
 */
namespace Ellemex.Chameleon.Engine.InterfaceDef
{
    public interface DialogCallback
    {
        bool ButtonActivated(DialogKey key, ElementKey ekey);
        bool ActionInitiated(DialogKey key, ElementKey ekey);
        bool AttributeChanged(DialogKey key, ElementKey ekey, string attributeName, string attributeValue);
        bool LinkNavigationRequested(DialogKey key, string href);
        bool CloseRequested(DialogKey key);
        bool DialogOpened(DialogKey key);
        bool DialogClosed(DialogKey key);
        bool DialogAcquired(DialogKey key);
        bool DialogYielded(DialogKey key);
    }
}
