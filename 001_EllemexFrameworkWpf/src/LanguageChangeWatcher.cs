/*
 * Starts a polling thread on construction that reads the global language every 500 ms. When the
 * value changes, the thread maps it to an available culture and switches the UI culture without
 * throwing. Dispose stops the thread and waits for it to end.
 */
using System;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace Ellemex.Framework.Wpf
{
	// A separate thread polls the global language and
	// switches the UI culture when it changes.
	internal class LanguageChangeWatcher : IDisposable
	{
		Thread worker;

		public LanguageChangeWatcher()
		{
			worker = new Thread(pollingThreadProc);
			worker.Start();
		}

		bool disposed = false;
		/// <summary>
		/// Volatile, so the polling thread sees the value Dispose sets; it is checked after each
		/// slow step.
		/// </summary>
		volatile bool terminate = false;

		void pollingThreadProc()
		{
			try
			{
				CultureInfo prevGlobalLanguage = null;

				while (true)
				{
					Thread.Sleep(500);
					if (terminate)
						break;

					CultureInfo globalLanguage = EllemexApplicationEssential.Current.CommonLocations.GlobalLanguage;
					if (terminate)
						break;

					// prevGlobalLanguage starts null, so the first non-null reading always
					// triggers a check. A null reading is ignored and leaves the previous value in
					// place.
					if (globalLanguage != null && !globalLanguage.Equals(prevGlobalLanguage))
					{
						prevGlobalLanguage = globalLanguage;
						CultureInfo ci = EllemexApplicationEssential.Current.ApplicationPolicy.FindAvailableCulture(globalLanguage);

						if (terminate)
							break;

						if (ci != null && !ci.Equals(EllemexApplicationEssential.Current.UICulture))
							EllemexApplicationEssentialInternal.Current.Localizer.SetCurrentUICulture(ci, false);

						if (terminate)
							break;
					}
				}
			}
			catch (ThreadInterruptedException)
			{
			}
		}

		public void Dispose()
		{
			if (!disposed)
			{
				if (worker != null)
				{
					terminate = true;
					// Interrupt wakes the thread from Thread.Sleep, and the loop ends on the
					// caught exception. Join then waits, so no switch runs after Dispose returns.
					worker.Interrupt();
					worker.Join();
					worker = null;
				}

				disposed = true;
			}

			GC.SuppressFinalize(this);
		}
	}
}
