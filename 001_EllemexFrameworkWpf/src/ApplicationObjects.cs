/*
 * Keeps process-wide registries of UI threads, root elements, windows, applications and resource
 * dictionaries as weak references, so being registered never keeps an object alive. Each list
 * serves as its own lock. Add keeps at most one entry per object. A window is also entered in the
 * root list, and an Ellemex application also in the application list. The ForEach methods purge
 * dead entries under the lock, copy the list and run the action outside the lock, sending element
 * and application actions to their dispatcher's thread. The GetAll methods copy without purging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Wpf
{
	// Keeps weak references to UI threads, root elements, windows, applications and localization dictionaries.
	internal static class ApplicationObjects
	{
		/// <summary>
		/// A thread entry counts as dead once its thread has ended, not only once it has been
		/// collected; see IsThreadDead.
		/// </summary>
		private static List<WeakReference> uiThreads = new List<WeakReference>();
		private static List<WeakReference> rootObjects = new List<WeakReference>();
		private static List<WeakReference> wpfWindows = new List<WeakReference>();
		private static List<WeakReference> apps = new List<WeakReference>();
		private static List<WeakReference> ellemexApps = new List<WeakReference>();
		private static List<WeakReference> localizationDictionaries = new List<WeakReference>();

		#region High-order methods

		// The delegate must not remove dead weak references from the "original"
		// because access to "original" is locked. Besides, call into the unknown code
		// must not occur while holding a lock.
		private static bool IsThreadDead(WeakReference weakref)
		{
			Thread tr = weakref.Target as Thread;
			return tr == null || !tr.IsAlive;
		}

		private static bool IsDead<T>(WeakReference weakref) where T : class
		{
			return null == weakref.Target as T;
		}

		private static void ForEach<T>(List<WeakReference> original, Action<T> act) where T : class
		{
			ForEach(original, act, IsDead<T>);
		}

		/// <summary>
		/// Purging and copying happen under the list's lock, so concurrent Add or Remove calls
		/// cannot change the list being walked. The action runs on the copy without the lock held.
		/// A target collected between the copy and the loop is skipped by the null check.
		/// </summary>
		private static void ForEach<T>(List<WeakReference> original, Action<T> act, Predicate<WeakReference> IsDead) where T : class
		{
			List<WeakReference> temp;
			lock (original)
			{
				original.RemoveAll(IsDead);
				temp = new List<WeakReference>(original);
			}

			foreach (WeakReference weakref in temp)
			{
				T o = weakref.Target as T;
				if (o != null)
				{
					act(o);
				}
			}
		}
		#endregion

		#region For Each
		public static void ForEachThread(Action<Thread> act)
		{
			ForEach(uiThreads, act, IsThreadDead);
		}

		public static void ForEachWindow(Action<Window> act)
		{
			ForEach(wpfWindows, DispatcherActionHelperFE(act));
		}

		public static void ForEachRoot(Action<FrameworkElement> act)
		{
			ForEach(rootObjects, DispatcherActionHelperFE<FrameworkElement>(act));
		}

		public static void ForEachApp(Action<Application> act)
		{
			ForEach(apps, DispatcherActionHelperApp(act));
		}

		public static void ForEachEllemexApp(Action<EllemexApplication> act)
		{
			ForEach(ellemexApps, DispatcherActionHelperApp(act));
		}

		/// <summary>
		/// The action runs directly when the caller is already on the application's dispatcher
		/// thread; otherwise it is handed to Blocking.Invoke with that dispatcher.
		/// </summary>
		private static Action<T> DispatcherActionHelperApp<T>(Action<T> act)
			where T : Application
		{
			return app =>
				{
					var d = app.Dispatcher;
					if (d.CheckAccess())
					{
						act(app);
					}
					else
					{
						Blocking.Invoke(() => act(app), d);
					}
				};
		}

		private static Action<T> DispatcherActionHelperFE<T>(Action<T> act) where T: FrameworkElement
		{
			return fe =>
				{
					var d = fe.Dispatcher;
					if (d.CheckAccess())
					{
						act(fe);
					}
					else
					{
						Blocking.Invoke(() => act(fe), d);
					}
				};
		}
		#endregion

		#region Singleton collection manager
		/// <summary>
		/// Entries match by reference equality on their target, so registering the same object
		/// twice leaves a single entry.
		/// </summary>
		private static void Add(object o, List<WeakReference> container)
		{
			lock (container)
			{
				// FindIndex == -1 means only that the object has not been added yet.
				if (container.FindIndex(weakref => weakref.Target == o) == -1)
				{
					container.Add(new WeakReference(o));
				}
			}
		}

		private static void Remove(object o, List<WeakReference> container)
		{
			lock (container)
			{
				container.RemoveAll(weakref => weakref.Target == o);
			}
		}

		private static void RemoveAll(List<WeakReference> container)
		{
			lock (container)
			{
				container.Clear();
			}
		}

		private static bool IsIn(object o, List<WeakReference> container)
		{
			lock (container)
			{
				return container.Exists(weakref => weakref.Target == o);
			}
		}
		#endregion

		#region Singleton collection type-specific methods
		public static void AddThread(Thread t)
		{
			Add(t, uiThreads);
		}

		public static void AddRoot(FrameworkElement e)
		{
			Add(e, rootObjects);
			if (e is Window)
			{
				Add(e, wpfWindows);
			}
		}

		/// <summary>
		/// Removes the element from both lists that AddRoot may have put it in.
		/// </summary>
		public static void RemoveRoot(FrameworkElement e)
		{
			if (e is Window)
			{
				Remove(e, wpfWindows);
			}
			Remove(e, rootObjects);
		}

		public static void AddApp(Application app)
		{
			Add(app, apps);
			if (app is EllemexApplication)
			{
				Add(app, ellemexApps);
			}
		}

		public static void AddDict(ResourceDictionary rd)
		{
			Add(rd, localizationDictionaries);
		}

		public static void RemoveAllDicts()
		{
			RemoveAll(localizationDictionaries);
		}

		public static bool IsRegistered(ResourceDictionary rd)
		{
			return IsIn(rd, localizationDictionaries);
		}
		#endregion

		#region Readonly collection generators and wrappers
		/// <summary>
		/// As an iterator, this body runs only when enumeration starts, so the snapshot reflects
		/// the list at the first MoveNext, not at the call. Unlike ForEach, it does not purge dead
		/// entries.
		/// </summary>
		private static IEnumerable<T> GetAll<T>(List<WeakReference> container) where T: class
		{
			// Enumeration of a collection is not thread-safe with respect to other threads.
			// Make a copy of weak references and return it instead to avoid changing the iterated collection.
			List<WeakReference> temp;
			lock (container)
			{
				temp = new List<WeakReference>(container);
			}

			// Dead references are "safely" skipped by null check
			foreach (WeakReference weakref in temp)
			{
				T o = weakref.Target as T;
				if (o != null)
				{
					yield return o;
				}
			}
		}

		public static IEnumerable<Thread> GetAllThreads()
		{
			return GetAll<Thread>(uiThreads);
		}

		public static IEnumerable<Window> GetAllWindows()
		{
			return GetAll<Window>(wpfWindows);
		}

		public static IEnumerable<FrameworkElement> GetAllRoots()
		{
			return GetAll<FrameworkElement>(rootObjects);
		}

		public static IEnumerable<Application> GetAllApps()
		{
			return GetAll<Application>(apps);
		}

		public static IEnumerable<EllemexApplication> GetAllEllemexApps()
		{
			return GetAll<EllemexApplication>(ellemexApps);
		}
		#endregion
	}
}
