using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Ellemex.Framework.Wpf
{
	/// <summary>
	/// Helper class for refreshing dynamic resource dictionaries. Actually, the refresh strategy assumes the merged resource dictionaries are dynamically comparable (!= equality)
	/// to the original ones.
	/// </summary>
	internal class ResourceDictionaryRefresher
	{
		private delegate void RefreshMergedDictionariesDelegate(System.Collections.ObjectModel.Collection<ResourceDictionary> mergedDictionaries);
		private static RefreshMergedDictionariesDelegate rmdDelegate;
		private static ControlCodeReplacement controlCodeReplacement;

		static ResourceDictionaryRefresher()
		{
			rmdDelegate = InternalRefreshMergedDictionaries;
			controlCodeReplacement = new ControlCodeReplacement();
		}


		#region Public Methods
		/// <summary>
		/// Refresh the application-level resource dictionaries.
		/// </summary>
		/// <param name="app">Application instance.</param>
		public static void Refresh(Application app)
		{
			// Off the UI thread, the refresh is queued with BeginInvoke. It runs later, so the
			// caller cannot assume it has finished on return.
			if(app.Dispatcher.CheckAccess())
				InternalRefreshMergedDictionaries(app.Resources.MergedDictionaries);
			else
				app.Dispatcher.BeginInvoke(rmdDelegate, app.Resources.MergedDictionaries);
		}

		/// <summary>
		/// Refresh the resource dictionary of the given framework element.
		/// </summary>
		/// <typeparam name="T">Type of the given framework element.</typeparam>
		/// <param name="t">Given framework element.</param>
		public static void Refresh<T>(T t) where T : FrameworkElement
		{
			if (t.Dispatcher.CheckAccess())
				InternalRefreshMergedDictionaries(t.Resources.MergedDictionaries);
			else
				t.Dispatcher.BeginInvoke(rmdDelegate, t.Resources.MergedDictionaries);
		}
		#endregion Public Methods

		#region Private Methods
		private static void InternalRefreshMergedDictionaries(System.Collections.ObjectModel.Collection<ResourceDictionary> mergedDictionaries)
		{
			// Only use reference equality!
			bool repl = false;

			IEllemexApplicationEssentialInternal app = EllemexApplicationEssentialInternal.Current;
			if(app != null)
				repl = app.ReplaceControlCodes;

			// The count is read once. Items are only replaced in place, never added or removed, so
			// the count stays valid.
			int count = mergedDictionaries.Count;
			for (int i = 0; i < count; i++)
			{
				ResourceDictionary item = mergedDictionaries[i];

				if (item != null)
				{
					ResourceDictionary newDict = null;
					// A dictionary with no Source cannot be reloaded, so its own merged
					// dictionaries are refreshed recursively instead.
					if (item.Source == null)
					{
						InternalRefreshMergedDictionaries(item.MergedDictionaries);
					}
					else if (!ApplicationObjects.IsRegistered(item))
					{
						newDict = LoadDictionary(repl, item.Source);
					}

					// Commit change
					if (newDict != null)
						mergedDictionaries[i] = newDict;
				}
			}
		}

		// Load a dictionary from a given source
		private static ResourceDictionary LoadDictionary(bool ReplaceControlCodes, Uri source)
		{
			try
			{
				ResourceDictionary dict = new ResourceDictionary();
				dict.Source = source;
				if (ReplaceControlCodes) 
					controlCodeReplacement.ReplaceCodes(dict);
				ApplicationObjects.AddDict(dict);

				return dict;
			}
			catch
			{
				return null;
			}
		}

		#endregion Private Methods

		private class ControlCodeReplacement
		{
			private Dictionary<string, string> ControlCodes;

			public ControlCodeReplacement()
			{
				ControlCodes = new Dictionary<string, string>()
				{
					{ "\\n" , "\n" },
					{ "\\t" , "\t" },
					{ "\\\"", "\"" },
					{ "\\v" , "\v" },
					{ "\\r" , "\r" },
					{ "\\\\", "\\" }
				};
			}

			/// <summary>
			/// The keys are copied first, since dict[key] is changed while they are walked. Each
			/// string is read once from left to right, so "\\\\n" becomes a backslash followed by n.
			/// </summary>
			public void ReplaceCodes(ResourceDictionary dict)
			{
				foreach (object key in dict.Keys.Cast<object>().ToList())
				{
					object res = dict[key];

					if (res is string)
					{
						string stringRes = Regex.Replace((string)res, @"\\[nt""vr\\]", m => ControlCodes[m.Value]);
						dict[key] = stringRes;
					}
				}
			}
		}
	}
}
