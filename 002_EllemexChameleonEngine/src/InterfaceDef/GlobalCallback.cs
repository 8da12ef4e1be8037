/*
 * Receives dialog events: button presses, actions, attribute changes, link navigation, close
 * requests, and a dialog opening, closing, being acquired or yielded, each returning a bool.
 */
namespace Ellemex.Chameleon.Engine.InterfaceDef
{
    interface GlobalCallback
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
