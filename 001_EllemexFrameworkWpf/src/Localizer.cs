/*
 * Resolves the startup UI culture once, in the constructor, which throws if none is available, and
 * switches the culture on request. The requested culture is mapped through the application policy
 * and each Ellemex application may refuse it. Registered threads, applications and root elements
 * are then relocalized, and the culture name is published to shared memory. A policy change
 * reapplies the current culture without throwing. Dispose unsubscribes from the policy and
 * releases the shared memory.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Windows;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Wpf
{
	// Switches the UI culture of registered threads, applications and root elements.
	internal class Localizer : IDisposable
	{
		#region Language IPC
		// The current language is published in a named shared memory
		// keyed by the process id, so that other processes can read it.
		private class LanguageSharedMemory : IDisposable
		{
			private MemoryMappedFile mmf;
			private int memsize;
			private int unitsize = 2; // size of char in bytes
			private int membytesize;

			public LanguageSharedMemory(int size)
			{
				memsize = size;
				// Example: 20 characters give a 40-byte mapping.
				membytesize = size * unitsize;

				try
				{
					// The map name contains the process id, so each process gets its own region,
					// which other processes can open by that id.
					mmf = MemoryMappedFile.CreateOrOpen("EllemexAppLanguage_" + Process.GetCurrentProcess().Id, membytesize);
				}
				catch (ArgumentOutOfRangeException e)
				{
					throw new FrameworkException("Wrong shared memory size: " + size, e);
				}
			}

			public void Write(string s)
			{
				if (s == null) { return; }

				try
				{
					using (var accessor = mmf.CreateViewAccessor(0, membytesize))
					{
						// Longer strings are cut to memsize characters and the rest is
						// zero-filled, so a short name fully overwrites a longer earlier one. With
						// memsize 20, "en-US" writes 5 characters followed by 15 zeros.
						var chars = Math.Min(s.Length, memsize);
						for (var i = 0; i < chars; i++)
						{
							accessor.Write(unitsize * i, s[i]);
						}
						// Write tailing zero
						for (var i = chars; i < memsize; i++)
						{
							accessor.Write(unitsize * i, '\0');
						}
					}
				}
				catch (Exception e)
				{
					throw new FrameworkException("Error during shared memory access", e);
				}
			}

			public void Dispose()
			{
				mmf.Dispose();
			}
		}
		private LanguageSharedMemory shmem;
		#endregion

		private CultureInfo userDefaultCulture;
		private CultureInfo currentUICulture;

		public Localizer()
		{
			// Captured before GetStartupCulture runs, because that method reads it as the first
			// choice under MUI.
			userDefaultCulture = CultureInfo.CurrentUICulture;

			var ci = GetStartupCulture();
			if (ci == null)
			{
				throw new FrameworkException("Cannot find any supported language (including en-US)");
			}
			// The shared memory is optional: a failure to create it only turns off publishing.
			try
			{
				shmem = new LanguageSharedMemory(20);
			}
			catch (FrameworkException)
			{
				shmem = null;
			}

			if (shmem != null)
			{
				shmem.Write(ci.Name);
			}

			// currentUICulture is still null here, so the setter always calls SetCurrentUICulture
			// with throwing on, and any refusal makes construction fail.
			CurrentUICulture = ci;

			// Because we subscribe to ApplicationPolicy.Changed, it is not eligible for GC now.
			var app = EllemexApplicationEssential.Current;
			if (app != null && app.ApplicationPolicy != null)
			{
				app.ApplicationPolicy.Changed += LanguageSettingsChanged;
			}
		}

		#region Startup language initialization
		private CultureInfo GetStartupCulture()
		{
			IEllemexApplicationEssential policy = EllemexApplicationEssential.Current;

			// Without MUI, only the global language is tried. If every step yields null, the
			// constructor throws.
			if (policy.CommonLocations.MUIEnabled)
			{
				// 1. if inside MUI environment, try to use the user UI culture
				var ci = policy.ApplicationPolicy.FindAvailableCulture(userDefaultCulture);

				if (ci != null)
				{
					return ci;
				}

				// 2. try to use the language requested by the application policy; may throw.
				try
				{
					ci = policy.ApplicationPolicy.FindAvailableCulture(policy.ApplicationPolicy.GetLanguage());
					if (ci != null)
					{
						return ci;
					}
				}
				catch (FrameworkException)
				{
				}
			}

			// 3. fall back to the global language.
			var global = policy.ApplicationPolicy.FindAvailableCulture(policy.CommonLocations.GlobalLanguage);
			if (global != null)
			{
				return global;
			}

			return null;
		}
		#endregion

		public CultureInfo CurrentUICulture
		{
			get
			{
				return currentUICulture;
			}
			set
			{
				// Compare first to avoid a heavy operation
				if (value == null || !value.Equals(currentUICulture))
				{
					SetCurrentUICulture(value, true);
				}
			}
		}

		// Returns whether a culture change was successfull. Throws exceptions if requested.
		public bool SetCurrentUICulture(CultureInfo ci, bool shouldThrow)
		{
			var oldCulture = currentUICulture;
			if (ci == null)
			{
				if (shouldThrow)
				{
					throw new FrameworkException("Cannot set empty language", new ArgumentNullException("ci"));
				}
				return false;
			}

			var requestedCulture = ci;
			// The requested culture is replaced by the policy's available match, which may differ
			// from it. A null match rejects the change.
			ci = EllemexApplicationEssential.Current.ApplicationPolicy.FindAvailableCulture(ci);
			if (ci == null)
			{
				if (shouldThrow)
				{
					throw new FrameworkException(string.Format("Language {0} (LCID = {1}) is not allowed by license", requestedCulture, requestedCulture.LCID));
				}
				return false;
			}

			var changeCancelled = false;

			// All applications are asked before any state changes. With shouldThrow, the first
			// refusal throws out of the loop. Otherwise the remaining applications are still asked
			// and the change is then dropped.
			ApplicationObjects.ForEachEllemexApp(app =>
				{
					if (!app.OnUICultureChanging(new UICultureChangingEventArgs(oldCulture, ci, shouldThrow)))
					{
						if (shouldThrow)
						{
							throw new FrameworkException(String.Format("Language change from {0} to {1} is not allowed by the application", oldCulture, ci));
						}

						changeCancelled = true;
					}
				});

			if (changeCancelled)
			{
				return false;
			}

			currentUICulture = ci;

			// Localization order is thread, application, root element
			ApplicationObjects.RemoveAllDicts();

			ApplicationObjects.ForEachThread(Localize);

			ApplicationObjects.ForEachEllemexApp(app =>
				{
					Localize(app);
					app.OnUICultureChanged(new UICultureChangedEventArgs(oldCulture, ci, shouldThrow));
				});

			ApplicationObjects.ForEachRoot(Localize);

			// The name is published only after every registered object has been relocalized.
			if (shmem != null)
			{
				shmem.Write(ci.Name);
			}

			return true;
		}

		#region Localize-by-type functions family

		public void Localize(Application app)
		{
			ResourceDictionaryRefresher.Refresh(app);
		}

		public void Localize(Thread t)
		{
			if (currentUICulture != null)
			{
				t.CurrentUICulture = currentUICulture;
			}
		}

		public void Localize(FrameworkElement e)
		{
			if (currentUICulture != null)
			{
				e.FlowDirection = currentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
			}

			ResourceDictionaryRefresher.Refresh(e);
		}
		#endregion

		#region Responding to policy changes
		private void LanguageSettingsChanged(object sender, EventArgs e)
		{
			// This call bypasses the setter's equality check, so the current culture is mapped
			// through the changed policy again and everything is relocalized, even when the
			// culture stays the same. If the policy no longer allows it, false is returned and the
			// old culture stays.
			SetCurrentUICulture(currentUICulture, false);
		}
		#endregion

		public void Dispose()
		{
			var app = EllemexApplicationEssential.Current;
			if (app != null && app.ApplicationPolicy != null)
			{
				app.ApplicationPolicy.Changed -= LanguageSettingsChanged;
			}
			if (shmem != null)
			{
				shmem.Dispose();
			}
		}
	}
}
