/*
 * Tracks WPF windows and the application as roots by adding them to ApplicationObjects,
 * registering their dispatcher threads as UI threads and localizing them. Class-level Loaded and
 * Unloaded handlers on Window send every window through RegisterRootExplicit and
 * UnregisterRootExplicit, and the constructor also catches windows that already exist. One lock
 * guards the window count: the first root registered hides the splash screen, a window that is
 * alone when registered raises the first-window notification once its content renders, and
 * removing the last window raises the last-window notification.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Wpf;

namespace Ellemex.Framework.Wpf
{
    class RealUIElementRegistrator : UIElementRegistrator
    {
        private bool firstWindowAdded;
        private object firstWindowMutex;

        public RealUIElementRegistrator() {
            firstWindowMutex = new object(); // also used to check count of windows

            // With no EllemexApplication running, the first-root splash handling is treated as
            // already done.
            firstWindowAdded = EllemexApplication.Current == null; // explicit startup completion

            // The final true makes these handlers run even when another handler has already marked
            // Loaded or Unloaded as handled.
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(NewRootHandler), true);
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.UnloadedEvent, new RoutedEventHandler(DeleteRootHandler), true);

            var app = Application.Current;
            if (app != null) {
                RegisterAppExplicit(app);
                var mainWindow = app.MainWindow;
                if (mainWindow != null) {
                    // The main window is registered before the others, so it is the one counted as
                    // alone and hooked for the first-window notification.
                    NewRootHandler(mainWindow, null);
                }
                foreach (Window v in app.Windows) {
                    if (v != mainWindow)
                        NewRootHandler(v, null);
                }
            }
        }

        private void NewRootHandler(object sender, RoutedEventArgs e) {
            var element = (FrameworkElement) sender;
            element.Unloaded += new RoutedEventHandler(DummyDeleteRootHandler); // just to guarantee a workaround even if plugin doesn't fire Unloaded on closing
            RegisterRootExplicit(element);
        }

        private static void DummyDeleteRootHandler(object sender, RoutedEventArgs e) {
            ((FrameworkElement) sender).Unloaded -= DummyDeleteRootHandler;
        }

        private void DeleteRootHandler(object sender, RoutedEventArgs e) {
            UnregisterRootExplicit((FrameworkElement) sender);
        }

        public override void RegisterRootExplicit(FrameworkElement root) {
            UIThreadFactory.RegisterUiThread(root.Dispatcher.Thread);

            EllemexApplicationEssentialInternal.Current.Localizer.Localize(root);
            
            bool needToFire = false;

            // The lock makes adding the root and counting windows one step, so two windows loading
            // at once cannot both see a count of one.
            lock (firstWindowMutex) {
                ApplicationObjects.AddRoot(root);

                if (!firstWindowAdded) {
                    firstWindowAdded = true;

                    Ellemex.Framework.Toolkit.SplashScreenCommunication.HideSplashScreen();
                }

                // With one window already open, a second one makes the count 2, so no notification
                // is hooked for it.
                if (root is Window && ApplicationObjects.GetAllWindows().Count() == 1) { // we want to notify about any window
                    needToFire = true;
                }
            }

            // The handler unsubscribes itself on the first ContentRendered, so the notification
            // fires once per qualifying window.
            if (needToFire) {
                Window candidate = root as Window;
                candidate.ContentRendered += new EventHandler(FirstWindowContentRendered);
            }
        }

        private void FirstWindowContentRendered(Object sender, EventArgs e) {
            Window window = (Window) sender;
            window.ContentRendered -= FirstWindowContentRendered;
            FireFirstWindowShow(window);
        }

        public override void UnregisterRootExplicit(FrameworkElement root) {
            bool needToFire = false;
            lock (firstWindowMutex) {
                ApplicationObjects.RemoveRoot(root);

                // Any() is checked after RemoveRoot, so it is false only when the window just
                // removed was the last one.
                if (root is Window && !ApplicationObjects.GetAllWindows().Any()) { // we want to notify about any window
                    needToFire = true;
                }
            }

            if (needToFire) {
                FireLastWindowClose(root as Window);
            }
        }

        public override void RegisterAppExplicit(Application app) {
            ApplicationObjects.AddApp(app);
            UIThreadFactory.RegisterUiThread(app.Dispatcher.Thread);
            EllemexApplicationEssentialInternal.Current.Localizer.Localize(app);
        }

        public override void UnregisterAppExplicit(Application app) {
            
        }
    }
}
