/*
 * Operations to create, replace, edit and close dialogs, each addressed by a DialogKey, with
 * elements addressed by ElementKey; creation takes XML source, a callback receiver and a frame.
 */
namespace Ellemex.Chameleon.Engine.InterfaceDef
{
    interface DialogInterface
    {
        DialogKey CreateAndShowDialog(DialogSource dialogSource, GlobalCallback callback, Chrome.DialogFrame nest);
        DialogKey ReplaceDialog(DialogKey oldkey, DialogSource dialogSource, GlobalCallback callback);
        void ReplaceDialog(DialogKey oldkey, DialogKey newkey);
        void UpdateElementAttribute(DialogKey key, ElementKey ekey, string attributeName, string attributeValue);
        string ReadElementAttribute(DialogKey key, ElementKey ekey, string attributeName);
        void CloseDialog(DialogKey key);
    }
}
