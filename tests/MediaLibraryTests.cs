using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellemex.Framework.MediaLibrary;
using Ellemex.Framework.SmmService;
using Xunit;
using MediaFile = Ellemex.Framework.MediaLibrary.File;

namespace Ellemex.Tests
{
    public class TestLibraryAdapter : LibraryAdapter
    {
        public TestLibraryAdapter(string prefix, MetadataService service, SimpleIpc ipc, ThumbnailStore thumbnails, SharedIndexedFolderSettings shared)
            : base(prefix, false, LibraryFeatures.FileScanning | LibraryFeatures.FolderManagement, ipc, service, thumbnails, service, shared)
        {
        }

        public MediaLibrary Library { get { return MediaLibrary; } }
    }

    public class MediaLibraryTests : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "ml-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly MetadataService service = new MetadataService();
        protected readonly SimpleIpc ipc = new SimpleIpc();
        protected readonly SharedIndexedFolderSettings.Store sharedStore = new SharedIndexedFolderSettings.Store();
        protected readonly TestLibraryAdapter adapter;

        public MediaLibraryTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "media"));
            adapter = new TestLibraryAdapter(Path.Combine(folder, "library"), service, ipc, new ThumbnailStore(Path.Combine(folder, "thumbs"), service), new SharedIndexedFolderSettings(sharedStore));
        }

        public void Dispose()
        {
            adapter.Close();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        protected static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        protected string CreateMediaFile(string name, string content = "data")
        {
            string path = Path.Combine(folder, "media", name);
            System.IO.File.WriteAllText(path, content);
            return path;
        }

        /// Adds a file of the media folder to the library, as the file scanner would.
        protected static MediaFile AddFile(MediaLibrary library, string path)
        {
            var drive = library.ForceDrive(Ellemex.Framework.MediaLibrary.Helper.LibraryPathHelper.GetLocalDriveNamePart(path), null);
            var folderEntity = library.ForceFolder(drive, Ellemex.Framework.MediaLibrary.Helper.LibraryPathHelper.GetFolderNamePart(new Uri(path)));
            var file = MediaFile.CreateFile(0, folderEntity.PKFolder, Path.GetFileNameWithoutExtension(path), Path.GetExtension(path), new FileInfo(path).Length,
                DateTime.UtcNow, DateTime.UtcNow, "picture", "", Guid.NewGuid().ToString(), DateTime.UtcNow);
            library.Entities.AddToFile(file);
            library.Save();
            return file;
        }

        [Fact]
        public void LibraryIsCreatedOnItsThreadAndReopened()
        {
            Assert.True(adapter.IsLibraryAvailable);
            Assert.True(adapter.IsMediaLibraryLoaded);
            Assert.False(adapter.Library.CheckAccess());
            Assert.True(System.IO.File.Exists(Path.Combine(folder, "library.db")));
            Assert.Same(adapter, LibraryAdapter.FromThread(adapter.Invoke(library => Thread.CurrentThread)));
            Assert.Equal("2.0", adapter.Invoke(library => Configuration.GetConfiguration(library.Entities, Configuration.DatabaseVersionKey).Value));
            string path = CreateMediaFile("a.jpg");
            long key = adapter.Invoke(library => AddFile(library, path).PKFile);
            adapter.Close();

            var reopened = new TestLibraryAdapter(Path.Combine(folder, "library"), service, ipc, null, new SharedIndexedFolderSettings(sharedStore));
            Assert.Equal("a", reopened.Invoke(library => MediaFile.GetFile(library.Entities, key).FileName));
            reopened.Close();
        }
    }
}
