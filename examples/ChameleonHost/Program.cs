/*
 * Shows a licence dialog described by an XML string through the dialog engine and prints every
 * callback the engine makes to Host. Main blocks on Host.Done until the OK button or a close
 * request sets it. It then closes the dialog and stops the engine.
 */
using System;
using System.Threading;
using Ellemex.Chameleon.Engine;
using Ellemex.Chameleon.Engine.InterfaceDef;

namespace ChameleonHost
{
    // Prints every callback; closing the window or pressing a button ends the dialog.
    class Host : DialogCallback
    {
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public DialogKey Key;
        bool Print(string s) { Console.WriteLine(s); return true; }
        /// <summary>
        /// Reads the state attribute of the element keyed agree, the check box in the XML, and
        /// returns what Done.Set returns, true once the event is set.
        /// </summary>
        public bool ButtonActivated(DialogKey key, ElementKey ekey) { Print("button " + ekey + ", agree=" + DialogEngine.ReadElementAttribute(key, new ElementKey("agree"), "state")); return Done.Set(); }
        public bool ActionInitiated(DialogKey key, ElementKey ekey) { return Print("action " + ekey); }
        public bool AttributeChanged(DialogKey key, ElementKey ekey, string name, string value) { return Print(ekey + "." + name + " = " + value); }
        public bool LinkNavigationRequested(DialogKey key, string href) { return Print("link " + href); }
        public bool CloseRequested(DialogKey key) { Print("close requested"); return Done.Set(); }
        public bool DialogOpened(DialogKey key) { return Print("opened " + key); }
        public bool DialogClosed(DialogKey key) { return Print("closed " + key); }
        public bool DialogAcquired(DialogKey key) { return Print("acquired " + key); }
        public bool DialogYielded(DialogKey key) { return Print("yielded " + key); }
    }

    static class Program
    {
        const string Xml = @"<?xml version='1.0'?>
<licensedialog title='Licence'>
  <content>
    <section title='Licence agreement'/>
    <para>Please read the <a href='https://example.invalid/licence'>licence</a>.</para>
    <check key='agree' label='I accept the licence'/>
  </content>
  <footer><button key='ok' text='OK'/></footer>
</licensedialog>";

        static void Main()
        {
            var host = new Host();
            // The engine is started with the host before any dialog exists, and stopped only after
            // the dialog is closed.
            DialogEngine.Start(host);
            var key = DialogEngine.CreateAndShowDialog(Xml, () => new Ellemex.Chameleon.Engine.Chrome.NullDialogOwner());
            host.Done.WaitOne();
            DialogEngine.CloseDialog(key);
            DialogEngine.Stop();
        }
    }
}
