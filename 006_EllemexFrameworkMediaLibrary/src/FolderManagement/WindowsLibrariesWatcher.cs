/*
 * Raises one static WindowsLibraryChanged event when Windows library definition files change. A
 * FileSystemWatcher on the libraries known folder reacts to changed, deleted or renamed
 * .library-ms files by starting a half-second timer. The timer's tick stops the timer and then
 * notifies subscribers, so a burst of file events before the tick yields a single notification.
 */
using System;
using System.IO;
using System.Windows.Threading;
using Ellemex.Framework.MediaLibrary.Helper;

namespace Ellemex.Framework.MediaLibrary.FolderManagement
{
	public static class WindowsLibrariesWatcher
	{
		private static FileSystemWatcher libraryDefinitionWatcher;
		private static DispatcherTimer timer;

		static WindowsLibrariesWatcher()
		{
			// When libraries are unsupported or the known folder is missing, neither the timer nor
			// the watcher is created, so the event never fires.
			if (!WindowsLibraryHelper.AreLibrariesSupported || WindowsLibraryHelper.LibrariesKnownFolder == null) return;

			try
			{
				timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle) { Interval = TimeSpan.FromSeconds(.5) };
				timer.Tick += timer_Event;

				libraryDefinitionWatcher = new FileSystemWatcher(WindowsLibraryHelper.LibrariesKnownFolder.Path)
				{
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
					Filter = "*.library-ms"
				};
				libraryDefinitionWatcher.Changed += libraryDefinitionWatcher_Changed;
				libraryDefinitionWatcher.Deleted += libraryDefinitionWatcher_Changed;
				libraryDefinitionWatcher.Renamed += libraryDefinitionWatcher_Changed;
				libraryDefinitionWatcher.EnableRaisingEvents = true;
			}
			catch (UnauthorizedAccessException)
			{
			}
		}

		private static void libraryDefinitionWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			timer.Start();
		}

		private static void timer_Event(object sender, EventArgs e)
		{
			timer.Stop();

			//Notify observers of the event
			var handler = WindowsLibraryChanged;
			// Event will be null if there are no subscribers
			if (handler != null) handler(null, new EventArgs());
		}

		public static event EventHandler<EventArgs> WindowsLibraryChanged;
	}
}
