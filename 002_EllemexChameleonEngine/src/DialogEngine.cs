using System;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using Ellemex.Chameleon.Engine.Chrome;
using Ellemex.Chameleon.Engine.InterfaceDef;
using Managed;

namespace Ellemex.Chameleon.Engine
{
    /// <summary>
    /// The start the host calls: Start runs the engine's STA UI thread with its Dispatcher, and
    /// every other call runs on that thread and returns what it returned or throws what it threw.
    /// </summary>
    public static class DialogEngine
    {
        public static void Start(DialogCallback callback)
        {
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                GlobalManagedObjects.dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            GlobalManagedObjects.uithread = thread;
            GlobalManagedObjects.parser = new Parser();
            GlobalManagedObjects.callback = new NativeCallbackWrapper(callback);
            thread.Start();
            ready.WaitOne();
            ModuleUninitializer._ModuleUninitializer.AddHandler((s, e) => Stop());
        }

        public static void Stop()
        {
            var dispatcher = GlobalManagedObjects.dispatcher;
            if (dispatcher == null) return;
            GlobalManagedObjects.dispatcher = null;
            dispatcher.InvokeShutdown();
            GlobalManagedObjects.uithread.Join();
        }

        /// <summary>
        /// Shows the dialog in its own window; the owner is made on the UI thread (NativeDialogOwner,
        /// NullDialogOwner or WpfDialogOwner).
        /// </summary>
        public static DialogKey CreateAndShowDialog(string xml, Func<Chrome.DialogOwner> owner)
        {
            return (DialogKey)Call(() => GlobalManagedObjects.parser.CreateAndShowDialog(new DialogSource(xml), GlobalManagedObjects.callback, new StandaloneWindow(owner())));
        }

        /// <summary>
        /// Shows the dialog in a window owned by the window of another of the engine's dialogs.
        /// </summary>
        public static DialogKey CreateAndShowDialog(string xml, DialogKey ownerDialog)
        {
            return CreateAndShowDialog(xml, () => (Chrome.DialogOwner)new Chrome.ChameleonDialogOwner(ownerDialog, GlobalManagedObjects.parser));
        }

        /// <summary>
        /// Shows the dialog in a host ContentControl, made on the UI thread.
        /// </summary>
        public static DialogKey CreateAndShowDialog(string xml, Func<ContentControl> nest)
        {
            return (DialogKey)Call(() => GlobalManagedObjects.parser.CreateAndShowDialog(new DialogSource(xml), GlobalManagedObjects.callback, new EmbeddedFrame(nest())));
        }

        public static DialogKey ReplaceDialog(DialogKey oldkey, string xml)
        {
            return (DialogKey)Call(() => GlobalManagedObjects.parser.ReplaceDialog(oldkey, new DialogSource(xml), GlobalManagedObjects.callback));
        }

        public static void ReplaceDialog(DialogKey oldkey, DialogKey newkey)
        {
            Call(() => { GlobalManagedObjects.parser.ReplaceDialog(oldkey, newkey); return null; });
        }

        public static string ReadElementAttribute(DialogKey key, ElementKey ekey, string attributeName)
        {
            return (string)Call(() => GlobalManagedObjects.parser.ReadElementAttribute(key, ekey, attributeName));
        }

        public static void UpdateElementAttribute(DialogKey key, ElementKey ekey, string attributeName, string attributeValue)
        {
            Call(() => { GlobalManagedObjects.parser.UpdateElementAttribute(key, ekey, attributeName, attributeValue); return null; });
        }

        public static void CloseDialog(DialogKey key)
        {
            Call(() => { GlobalManagedObjects.parser.CloseDialog(key); return null; });
        }

        private static void RealCall(DataCarrier data)
        {
            try
            {
                data.Result = data.Call();
            }
            catch (Exception e)
            {
                data.Error = e;
            }
        }

        private static object Call(Func<object> call)
        {
            var data = new DataCarrier { Call = call };
            GlobalManagedObjects.dispatcher.Invoke(new RealCallDelegate(RealCall), data);
            if (data.Error != null) throw data.Error;
            return data.Result;
        }
    }
}
