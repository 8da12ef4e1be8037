using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ellemex.Framework.MediaLibrary;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmService;
using Xunit;
using MediaFile = Ellemex.Framework.MediaLibrary.File;

namespace Ellemex.Tests
{
    public class TestLibraryAdapter : LibraryAdapter
    {
        public TestLibraryAdapter(string prefix, MetadataService service, SimpleIpc ipc, ThumbnailStore thumbnails, SharedIndexedFolderSettings shared, bool isReadOnly = false)
            : base(prefix, isReadOnly, LibraryFeatures.FileScanning | LibraryFeatures.FolderManagement, ipc, service, thumbnails, service, shared)
        {
        }

        public MediaLibrary Library { get { return MediaLibrary; } }
    }

    public abstract class LibraryTestBase : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "ml-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly MetadataService service = new MetadataService();
        protected readonly SimpleIpc ipc = new SimpleIpc();
        protected readonly SharedIndexedFolderSettings.Store sharedStore = new SharedIndexedFolderSettings.Store();
        protected readonly TestLibraryAdapter adapter;

        protected LibraryTestBase()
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

        protected void RunSql(string sql)
        {
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(folder, "library.db")))
            {
                connection.Open();
                using (var command = new System.Data.SQLite.SQLiteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }
    }

    public class MediaLibraryTests : LibraryTestBase
    {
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
            var second = new TestLibraryAdapter(Path.Combine(folder, "second"), service, ipc, null, new SharedIndexedFolderSettings(sharedStore));
            Assert.Empty(second.Invoke(library => library.Entities.File.ToList()));
            Assert.Same(second, LibraryAdapter.FromThread(second.Invoke(library => Thread.CurrentThread)));
            second.Close();
            adapter.Close();

            var reopened = new TestLibraryAdapter(Path.Combine(folder, "library"), service, ipc, null, new SharedIndexedFolderSettings(sharedStore));
            Assert.Equal("a", reopened.Invoke(library => MediaFile.GetFile(library.Entities, key).FileName));
            reopened.Close();
        }

        [Fact]
        public void ReadOnlyAdapterOpensOnlyAnExistingLibrary()
        {
            string path = CreateMediaFile("r.jpg");
            long key = adapter.Invoke(library => AddFile(library, path).PKFile);
            adapter.Close();

            // A new process: its shared settings store has not been written yet.
            var readOnly = new TestLibraryAdapter(Path.Combine(folder, "library"), service, ipc, null, new SharedIndexedFolderSettings(new SharedIndexedFolderSettings.Store()), true);
            Assert.True(readOnly.IsLibraryAvailable);
            Assert.Equal("r", readOnly.Invoke(library => MediaFile.GetFile(library.Entities, key).FileName));
            readOnly.Close();

            var missing = new TestLibraryAdapter(Path.Combine(folder, "missing"), service, ipc, null, new SharedIndexedFolderSettings(sharedStore), true);
            Assert.False(missing.IsLibraryAvailable);
            Assert.False(System.IO.File.Exists(Path.Combine(folder, "missing.db")));
        }

        [Fact]
        public void WorkRunsOnTheLibraryThread()
        {
            var library = adapter.Library;
            Assert.False(library.CheckAccess());
            Assert.Throws<InvalidOperationException>(() => library.VerifyAccess());
            Assert.True(adapter.Invoke(l => l.CheckAccess()));
            Assert.Equal(5, library.Invoke(l => 5));
            var ran = new ManualResetEvent(false);
            library.BeginInvoke(l => ran.Set());
            Assert.True(ran.WaitOne(5000));
            Assert.Throws<ArgumentException>(() => adapter.Invoke(l => { throw new ArgumentException("inside"); }));
        }

        [Fact]
        public void SaveReportsChangesAndBroadcastsCommit()
        {
            var files = new List<MediaFile>();
            var folders = new List<FolderChangedEventArgs>();
            var messages = new List<Ellemex.Framework.SmmContracts.SimpleIpcMessage>();
            adapter.FilesChanged += (s, e) => files.AddRange(e.Added);
            adapter.FolderChanged += (s, e) => folders.Add(e);
            ipc.MessageReceived += (s, e) => { lock (messages) messages.Add(e.Message); };
            string path = CreateMediaFile("b.jpg");
            adapter.Invoke(library => AddFile(library, path));
            Assert.Equal("b", files.Single().FileName);
            Assert.Equal(FolderChangedType.Added, folders.Single().ChangedType);
            WaitFor(() => { lock (messages) return messages.Contains(Ellemex.Framework.SmmContracts.SimpleIpcMessage.Commit); });
        }

        [Fact]
        public void DrivesFoldersAndFilesAreFound()
        {
            string path = CreateMediaFile("c.png");
            adapter.Invoke(library =>
            {
                var file = AddFile(library, path);
                file.IsHidden = null;
                file.IsHidden = true;
                library.Save();
                Assert.True(MediaFile.GetFile(library.Entities, file.PKFile).IsHidden);
                Assert.Equal(new Uri(path), file.Uri);
                var folderEntity = file.Folder;
                Assert.Equal(file.PKFile, folderEntity.GetFile(new Uri(path)).PKFile);
                Assert.Equal(new[] { "c" }, folderEntity.Files.Select(f => f.FileName).ToArray());
                var drive = Drive.GetDrive(library.Entities, folderEntity.FKDrive);
                Assert.Same(drive, library.ForceDrive(drive.DriveName, null));
                Assert.Equal(folderEntity.PKFolder, library.ForceFolder(drive, folderEntity.FolderName).PKFolder);
                string parent = Path.GetDirectoryName(Path.GetDirectoryName(path)) + Path.DirectorySeparatorChar;
                Assert.Contains(folderEntity.PKFolder, drive.GetFoldersRecursive(Ellemex.Framework.MediaLibrary.Helper.LibraryPathHelper.GetLocalFolderNamePart(parent)).Select(f => f.PKFolder).ToList());
            });
        }

        [Fact]
        public void TagsAreAddedListedAndRemoved()
        {
            string one = CreateMediaFile("t1.jpg"), two = CreateMediaFile("t2.jpg");
            long first = adapter.Invoke(library =>
            {
                Assert.Equal(0, FileTag2.GetTotalOccurrence(library.Entities));
                var files = new[] { AddFile(library, one), AddFile(library, two) };
                Tag.AddTagsToFiles(library, files, new[] { "Holiday", "Beach" }, TagTypeValue.UserTag);
                Tag.AddTagsToFiles(library, files.Take(1), new[] { "Sunset" }, TagTypeValue.UserTag);
                var all = Tag.GetAllTags(library).ToDictionary(tag => tag.TagName, tag => tag.TagOccurrence);
                Assert.Equal(2, all["Holiday"]);
                Assert.Equal(1, all["Sunset"]);
                Assert.Equal(new[] { "Beach", "Holiday", "Sunset" }, Tag.GetTagsOfFile(library, files[0].PKFile).Select(tag => tag.TagName).OrderBy(n => n));
                var holiday = library.Entities.Tag.Single(tag => tag.TagName == "Holiday");
                Assert.Equal(2, Tag.GetFilesWithTag(library, holiday.PKTag).Count());
                Tag.DeleteTagsFromFiles(library, files.Take(1), new[] { holiday });
                Assert.Single(Tag.GetFilesWithTag(library, holiday.PKTag));
                Tag.UpdateOneFileTag(library, files[1], new[] { "Beach" }, TagTypeValue.UserTag);
                Assert.Equal(new[] { "Beach" }, Tag.GetTagsOfFile(library, files[1].PKFile).Select(tag => tag.TagName));
                return files[0].PKFile;
            });
            // Another program's change without the tag property, here a new title, keeps the user tags.
            service.WriteMetadata(new MediaPath(new Uri(one), false), new Dictionary<IPropertyKey, object> { { PropertyKeyFactory.Create(PredefinedPropertyKey.Title), "Renamed" } });
            Assert.Equal("Renamed", adapter.Invoke(library => MediaFile.GetFile(library.Entities, first).Title));
            Assert.Equal(new[] { "Beach", "Sunset" }, adapter.Invoke(library => Tag.GetTagsOfFile(library, first).Select(tag => tag.TagName).OrderBy(n => n).ToArray()));

            long beach = adapter.Invoke(library => library.Entities.Tag.Single(tag => tag.TagName == "Beach").PKTag);
            adapter.Invoke(library => Tag.DeleteTags(library, library.Entities.Tag.Where(tag => tag.PKTag == beach).ToList()));
            WaitFor(() => adapter.Invoke(library => library.Entities.FileTag2.Single(ft => ft.PrimaryKey == first && ft.KeyType == (byte)FileTagType.File).KeyNumber == 1));
            Assert.False(adapter.Invoke(library => library.Entities.FileTag2.Any(ft => ft.PrimaryKey == beach && ft.KeyType == (byte)FileTagType.Tag)));

            // The write-back after a user tag's deletion writes the user tags alone, so a folder tag is not read back as a user tag.
            adapter.Invoke(library => Tag.AddTagsToFiles(library, new[] { MediaFile.GetFile(library.Entities, first) }, new[] { "FolderMedia" }, TagTypeValue.FolderTag));
            adapter.Invoke(library => Tag.DeleteTags(library, library.Entities.Tag.Where(tag => tag.TagName == "Sunset").ToList()));
            Func<string> written = () => service.GetMetadata(new MediaPath(new Uri(one), false), null, DateTime.MinValue, GmdsUpdate.Sync).GeneralMetadata.GetString(PropertyKeyFactory.Create(PredefinedPropertyKey.pkStudioSmartTags));
            WaitFor(() => written() != null && written() != "Sunset" && adapter.Invoke(library => MediaFile.GetFile(library.Entities, first).StateInternal & (int)(FileStates.MetadataNeedWriteBack | FileStates.MetadataWritingBack)) == 0);
            Assert.Equal("", written());
            Assert.Equal(new[] { "FolderMedia" }, adapter.Invoke(library => Tag.GetTagsOfFile(library, first).Select(tag => tag.TagName).ToArray()));
        }

        [Fact]
        public void TagNamesAreCheckedAndCorrected()
        {
            Assert.True(Tag.IsTagNameValid("Summer 2024"));
            Assert.False(Tag.IsTagNameValid(" lead"));
            Assert.False(Tag.IsTagNameValid(""));
            Assert.False(Tag.IsTagNameValid("a;b"));
            Assert.Equal("ab", Tag.CorrectTagName("  a;b "));
            Assert.Throws<ArgumentException>(() => Tag.CreateTag("bad;name", TagTypeValue.UserTag));
        }

        [Fact]
        public void PlaylistKeepsItsEntriesInOrder()
        {
            string one = CreateMediaFile("p1.mp3"), two = CreateMediaFile("p2.mp3");
            adapter.Invoke(library =>
            {
                var first = AddFile(library, one);
                var second = AddFile(library, two);
                var playlist = Playlist.CreateNewPlaylist(library.Entities, "Mix", PlaylistType.NormalList, AlbumSortingMode.Manually);
                playlist.AddFiles(new[] { second.PKFile, first.PKFile });
                library.Save();
                var loaded = Playlist.LoadPlaylist(library.Entities, "Mix", (int)PlaylistType.NormalList, AlbumSortingMode.Manually);
                Assert.Equal(new[] { "p2", "p1" }, PlaylistFile.LoadAndInitWithFile(loaded).Select(entry => entry.File.FileName));
                Playlist.RemoveFile(PlaylistFile.LoadAndInitWithFile(loaded).First());
                library.Save();
                Assert.Equal(new[] { "p1" }, PlaylistFile.LoadAndInitWithFile(loaded).Select(entry => entry.File.FileName));
                Playlist.Delete(loaded);
                library.Save();
                Assert.Null(Playlist.LoadPlaylist(library.Entities, "Mix", (int)PlaylistType.NormalList, AlbumSortingMode.Manually));
                Assert.Equal(0, library.Entities.PlaylistFile.Count());
            });
        }

        [Fact]
        public void SaveDropsAFailedInsertAndRethrowsAFailedUpdate()
        {
            adapter.Invoke(library => library.Save());
            RunSql("CREATE TRIGGER refuse_insert BEFORE INSERT ON Tag WHEN NEW.TagName = 'bad' BEGIN SELECT RAISE(ABORT, 'refused'); END;"
                + "CREATE TRIGGER refuse_update BEFORE UPDATE ON Tag WHEN NEW.TagName = 'worse' BEGIN SELECT RAISE(ABORT, 'refused'); END;");
            var added = new List<string>();
            adapter.TagsChanged += (s, e) => added.AddRange(e.Added.Select(tag => tag.TagName));
            adapter.Invoke(library =>
            {
                library.Entities.AddToTag(Tag.CreateTag("bad", TagTypeValue.UserTag));
                library.Entities.AddToTag(Tag.CreateTag("good", TagTypeValue.UserTag));
                library.Save();
                Assert.Equal(new[] { "good" }, library.Entities.Tag.Select(tag => tag.TagName).ToArray());
                library.Entities.Tag.Single().TagName = "worse";
                Assert.Throws<System.Data.UpdateException>(() => library.Save());
            });
            Assert.Equal(new[] { "good" }, added);
        }

        [Fact]
        public void SmartAlbumFindsItsTag()
        {
            adapter.Invoke(library =>
            {
                var tag = Tag.AddTagsToMediaLibrary(library, new[] { "Cats" }, TagTypeValue.UserTag).Single();
                var album = SmartAlbum.CreateNewSmartAlbum(library.Entities, "Pets", SmartAlbumType.Normal, SmartAlbumSortMode.Name);
                var albumTag = SmartAlbumTag.CreateNewSmartAlbumTag(library.Entities, album.PKSmartAlbum, tag.PKTag, SmartAlbumTagType.NormalTag, "Cats", 0, SmartAlbumTagState.Included);
                Assert.Equal("Pets", SmartAlbum.GetSmartAlbum(library.Entities, "Pets").Name);
                Assert.Equal(albumTag.PKSmartAlbumTag, SmartAlbumTag.GetSmartAlbumTag(library.Entities, albumTag.PKSmartAlbumTag).PKSmartAlbumTag);
                var loaded = SmartAlbumTag.GetSmartAlbumTag2(library.Entities, albumTag.PKSmartAlbumTag, SmartAlbumTagType.NormalTag);
                Assert.Equal("Cats", loaded.Tag.TagName);
                Assert.Equal("Pets", loaded.SmartAlbum.Name);
                Assert.Null(SmartAlbumTag.GetSmartAlbumTag2(library.Entities, albumTag.PKSmartAlbumTag, SmartAlbumTagType.GeoTag));
            });
        }

        [Fact]
        public void PersonsFacesAndGroupsReportTheirChanges()
        {
            var persons = new List<string>();
            int faces = 0;
            adapter.PersonChanged += (s, e) => persons.AddRange(e.Added.Select(person => person.PersonName).Concat(e.Modified.Select(m => m.Entity.PersonName + "*")));
            adapter.FaceChanged += (s, e) => faces += e.Added.Count();
            string path = CreateMediaFile("face.jpg");
            adapter.Invoke(library =>
            {
                var file = AddFile(library, path);
                var person = Person.CreateNewPerson(library.Entities, "Ada", 0);
                library.Save();
                var face = new Face { FKFile = file.PKFile, FKPerson = person.PKPerson };
                library.Entities.AddToFace(face);
                library.Save();
                person.FKKeyFace = face.PKFace;
                var group = new FaceGroup { Name = "Family" };
                library.Entities.AddToFaceGroup(group);
                library.Save();
                library.Entities.AddToFaceGroupPerson(FaceGroupPerson.CreateFaceGroupPerson(0, group.PKGroup, person.PKPerson));
                library.Save();
                Assert.Equal(face.PKFace, Person.GetPerson(library.Entities, person.PKPerson).FKKeyFace);
            });
            Assert.Equal(new[] { "Ada", "Ada*" }, persons);
            Assert.Equal(1, faces);
        }

        [Fact]
        public void SettingsAndTypedPropertiesAreKept()
        {
            bool changed = false;
            adapter.FileScannerSettingsChanged += (s, e) => changed = true;
            adapter.FileScannerSettings = new FileScannerSettings(true, false);
            Assert.True(changed);
            Assert.True(adapter.FileScannerSettings.SkipSmallFiles);
            Assert.False(sharedStoreIndexSmallFiles());
            var when = new DateTime(2024, 5, 6, 7, 8, 9);
            adapter.Invoke(library =>
            {
                Property.GetOrCreate(library.Entities, "viewer", "zoom").Value = 1.5;
                Property.GetOrCreate(library.Entities, "viewer", "last").Value = when;
                Property.GetOrCreate(library.Entities, "viewer", "name").Value = "Ada";
                library.Save();
            });
            adapter.Close();
            var reopened = new TestLibraryAdapter(Path.Combine(folder, "library"), service, ipc, null, new SharedIndexedFolderSettings(sharedStore));
            Assert.True(reopened.FileScannerSettings.SkipSmallFiles);
            reopened.Invoke(library =>
            {
                Assert.Equal(1.5, Property.GetOrCreate(library.Entities, "viewer", "zoom").Value);
                Assert.Equal(when, Property.GetOrCreate(library.Entities, "viewer", "last").Value);
                Assert.Equal("Ada", Property.GetOrCreate(library.Entities, "viewer", "name").Value);
                Assert.Null(Property.GetOrCreate(library.Entities, "viewer", "unset").Value);
            });
            reopened.Close();
        }

        bool sharedStoreIndexSmallFiles()
        {
            var copy = new SharedIndexedFolderSettings(sharedStore);
            return copy.IndexSmallFiles;
        }

        [Fact]
        public void SqlFunctionsFollowTheCulture()
        {
            adapter.Invoke(library => library.Save());
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(folder, "library.db")))
            {
                connection.Open();
                using (var command = new System.Data.SQLite.SQLiteCommand("SELECT LOWER('ÄÖÜ'), UPPER('äöü'), 'Ä' = 'ä' COLLATE NOCASE, CHARINDEX('B', 'abc'), LOWER(NULL) IS NULL AND UPPER(NULL) IS NULL, CHARINDEX('a', 'abca', 1), CHARINDEX('a', 'abca', 2)", connection))
                using (var reader = command.ExecuteReader())
                {
                    reader.Read();
                    Assert.Equal("äöü", reader.GetString(0));
                    Assert.Equal("ÄÖÜ", reader.GetString(1));
                    Assert.Equal(1L, reader.GetInt64(2));
                    Assert.Equal(0L, reader.GetInt64(3));
                    Assert.Equal(1L, reader.GetInt64(4));
                    Assert.Equal(new[] { 1L, 4L }, new[] { reader.GetInt64(5), reader.GetInt64(6) });
                }
            }
        }

        [Fact]
        public void FileStorageLivesBesideTheDatabase()
        {
            string root = adapter.GetFileStorageRootFolder("Thumbnails");
            Assert.True(Directory.Exists(root));
            Assert.StartsWith(folder, root);
            string item = adapter.GetFileStorageItemPath("Covers", "ab12", ".jpg");
            Assert.Equal(Path.Combine(adapter.GetFileStorageRootFolder("Covers"), "ab", "ab12.jpg"), item);
        }

        [Fact]
        public void DamagedDatabaseIsResetOnce()
        {
            adapter.Close();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            System.IO.File.WriteAllText(Path.Combine(folder, "broken.db"), new string('x', 4096));
            var broken = new TestLibraryAdapter(Path.Combine(folder, "broken"), service, ipc, null, new SharedIndexedFolderSettings(sharedStore));
            Assert.True(broken.IsLibraryAvailable);
            Assert.True(System.IO.File.Exists(Path.Combine(folder, "broken.db.corrupt")));
            broken.Close();
        }

        [Fact]
        public void OldFileTagsAreUpgradedToKeyLists()
        {
            string path = CreateMediaFile("u.jpg");
            adapter.Invoke(library => { AddFile(library, path); library.Entities.AddToTag(Tag.CreateTag("Old", TagTypeValue.UserTag)); library.Save(); });
            adapter.Close();
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            RunSql("DROP TABLE FileTag2; INSERT INTO FileTag (FKFile, FKTag) SELECT PKFile, PKTag FROM File, Tag; UPDATE Configuration SET Value = '1.0' WHERE \"Key\" = 'Database.Version.Version';");
            var reopened = new TestLibraryAdapter(Path.Combine(folder, "library"), service, ipc, null, new SharedIndexedFolderSettings(sharedStore));
            reopened.Invoke(library =>
            {
                Assert.Equal("2.0", Configuration.GetConfiguration(library.Entities, Configuration.DatabaseVersionKey).Value);
                Assert.Equal(new[] { "Old" }, Tag.GetTagsOfFile(library, library.Entities.File.Single().PKFile).Select(tag => tag.TagName));
                Assert.Empty(library.Entities.FileTag);
            });
            reopened.Close();
        }
    }
}
