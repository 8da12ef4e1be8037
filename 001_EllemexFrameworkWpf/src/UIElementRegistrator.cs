/*
 * Abstract base for registering root elements and applications. Subclasses implement the four
 * register calls and raise FirstWindowShow and LastWindowClose through the protected helpers,
 * which deliver each event on the application's main dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Ellemex.Framework.Wpf
{
	internal abstract class UIElementRegistrator
	{
		public abstract void RegisterRootExplicit(FrameworkElement root);
		public abstract void UnregisterRootExplicit(FrameworkElement root);
		public abstract void RegisterAppExplicit(Application app);
		public abstract void UnregisterAppExplicit(Application app);


		public event EventHandler<FirstWindowShowEventArgs> FirstWindowShow;
		public event EventHandler<LastWindowCloseEventArgs> LastWindowClose;

		#region Protected Helper Methods
		protected void FireFirstWindowShow(Window root)
		{
			FireEventInMainThread(FirstWindowShow, new FirstWindowShowEventArgs { FirstWindow = root });
		}

		protected void FireLastWindowClose(Window root)
		{
			FireEventInMainThread(LastWindowClose, new LastWindowCloseEventArgs { LastWindow = root }); 
		}


		/// <summary>
		/// Returns when there are no subscribers. When called from another thread, it runs the
		/// handlers synchronously on the dispatcher of Application.Current; when no application
		/// exists, or the caller already owns that dispatcher, it runs them directly on the current
		/// thread.
		/// </summary>
		private void FireEventInMainThread<T>(EventHandler<T> ev, T args) where T : EventArgs
		{
			if(ev == null)
				return;
			Application app = Application.Current;
			Dispatcher appDispatcher = app == null ? null : app.Dispatcher;
			if (appDispatcher != null && !appDispatcher.CheckAccess())
			{
				appDispatcher.Invoke(new Action(() => 
							         {
											ev(this, args);
							         }));
			}
			else
			{
				ev(this, args);
			}
		}

		#endregion
	}
}
