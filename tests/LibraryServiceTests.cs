using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Ellemex.Framework.MediaLibrary;
using Ellemex.Framework.MediaLibrary.FolderManagement;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using Ellemex.Framework.SmmService;
using Xunit;
using MediaFile = Ellemex.Framework.MediaLibrary.File;

namespace Ellemex.Tests
{
    public class LibraryServiceTests : LibraryTestBase
    {
        string CreatePicture(string name, int width, int height)
        {
            string path = Path.Combine(folder, "media", name);
            var random = new Random(1);
            using (var bitmap = new Bitmap(width, height))
            {
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void MetadataIsReadIntoTheFile()
        {
            string path = CreateMediaFile("song.mp3", new string('x', 500));
            service.WriteMetadata(new MediaPath(new Uri(path), false), new Dictionary<IPropertyKey, object> { { PropertyKeyFactory.Create(PredefinedPropertyKey.Rating), 4 } });
            adapter.Invoke(library =>
            {
                var metadata = MetadataProvider.Create(new Uri(path));
                Assert.Equal("song", metadata.Title);
                Assert.Equal("audio/mpeg", metadata.MimeType);
                Assert.Equal(MediaKind.Music, metadata.MediaKind);
                Assert.Equal(500, metadata.FileSize);

                var file = AddFile(library, path);
                file.SourceUpdating();
                Assert.True(file.IsSourceUpdating);
                file.SourceUpdated(library, SourceUpdatedOptions.DoNotUpdateThumbnail, null);
                Assert.False(file.IsSourceUpdating);
                Assert.Equal("song", MediaFile.GetFile(library.Entities, file.PKFile).Title);
                Assert.Equal(4, file.Rating);
            });
            var basic = BasicMetadataProvider.Create(new Uri("nmds://device" + Path.Combine(folder, "media")));
            Assert.True(basic.IsExisting);
            var local = BasicMetadataProvider.Create(new Uri(Path.Combine(folder, "media")));
            Assert.True(local.IsExisting && local.IsFolder);
            Assert.Equal(Directory.GetLastWriteTimeUtc(Path.Combine(folder, "media")), local.FileModificationTime);
        }

        [Fact]
        public void ThumbnailsAreMadeForLargePicturesOnly()
        {
            string large = CreatePicture("large.png", 300, 200), small = CreatePicture("small.png", 20, 20);
            adapter.Invoke(library =>
            {
                var file = AddFile(library, large);
                file.UpdateMetadata();
                Assert.Equal(new[] { 300, 200 }, new[] { file.Width.Value, file.Height.Value });
                Assert.Equal(1.5f, file.AspectRatio);
                Assert.Equal(ThumbnailState.HasThumbnailInSmm, file.UpdateThumbnail(service.GetObjectId(new MediaPath(new Uri(large), false))));
                Assert.Equal(ThumbnailState.NoThumbnail, AddFile(library, small).UpdateThumbnail(service.GetObjectId(new MediaPath(new Uri(small), false))));
            });
            using (var thumbnail = Image.FromFile(Directory.GetFiles(Path.Combine(folder, "thumbs"), "*Size_216x216_CenterCut.png").Single()))
                Assert.Equal(216, thumbnail.Width);
        }

        [Fact]
        public void ThumbnailStatesAreResetWhenTheCorruptionCountChanges()
        {
            string path = CreateMediaFile("t.jpg");
            long key = adapter.Invoke(library =>
            {
                var file = AddFile(library, path);
                file.ThumbnailStateInternal = (int)ThumbnailState.HasThumbnailInSmm;
                library.Save();
                return file.PKFile;
            });
            adapter.Close();
            service.SetConfiguration("ThumbnailStreamProvider.CorruptionCount", "1");
            var reopened = new TestLibraryAdapter(Path.Combine(folder, "library"), service, ipc, null, new SharedIndexedFolderSettings(sharedStore));
            WaitFor(() => reopened.Invoke(library => MediaFile.GetFile(library.Entities, key).ThumbnailStateInternal) != (int)ThumbnailState.HasThumbnailInSmm);
            Assert.Equal("1", reopened.Invoke(library => Configuration.GetConfiguration(library.Entities, "ThumbnailStreamProvider.CorruptionCount").Value));

            // A thumbnail store upgraded from an older version is then the latest.
            reopened.Invoke(library => { library.Entities.AddToConfiguration(Configuration.CreateConfiguration("ThumbnailProvider Version", "0")); library.Save(); });
            ThumbnailUpgrade.SaveVersion(reopened);
            Assert.True(ThumbnailUpgrade.IsThumbnailStoreLatest(reopened));
            reopened.Close();
        }

        [Fact]
        public void IndexedFoldersAreSavedSupersededAndShared()
        {
            string media = Path.Combine(folder, "media"), sub = Path.Combine(media, "sub");
            Directory.CreateDirectory(sub);
            string picture = CreateMediaFile("i.jpg");
            var changes = new List<SupersedeDetectionResult>();
            adapter.IndexedFoldersChanged += (s, e) => changes.Add(e.Result);
            adapter.Invoke(library =>
            {
                var folders = library.IndexedFolders;
                folders.Add(new IndexedFolder(sub));
                folders.SaveChanges(true);
                Assert.Throws<FolderAlreadyWatchedException>(() => folders.Add(new IndexedFolder(sub)));
                folders.Add(new IndexedFolder(media));
                folders.SaveChanges(true);
                Assert.Equal(new[] { media + Path.DirectorySeparatorChar }, folders.Select(f => f.FolderPath).ToArray());
                Assert.Equal(new[] { "FolderPath" }, library.Entities.FolderConfiguration.ToList().Select(c => c.Path == media + Path.DirectorySeparatorChar ? "FolderPath" : c.Path).ToArray());
                AddFile(library, picture);
                var statistics = folders.Single().GetFolderStatistics(library);
                Assert.Equal(1, statistics.PictureCount);
            });
            Assert.Single(changes[1].SupersededFolders);
            var shared = new SharedIndexedFolderSettings(sharedStore);
            Assert.Equal(new[] { service.GetObjectId(new MediaPath(new Uri(media + Path.DirectorySeparatorChar), true)) }, shared.FolderIds.Cast<MediaObjectId>().ToArray());

            adapter.Invoke(library =>
            {
                Assert.True(library.IndexedFolders.Remove(library.IndexedFolders.Single()));
                library.IndexedFolders.SaveChanges(true);
                Assert.Empty(library.Entities.FolderConfiguration);
            });
            shared.Retrieve();
            Assert.Empty(shared.FolderIds);
        }

        [Fact]
        public void SharedSettingsFromAnotherProcessReachTheLibrary()
        {
            adapter.Invoke(library => library.IndexedFolders.Count());
            var other = new SharedIndexedFolderSettings(sharedStore);
            other.IndexSmallFiles = false;
            WaitFor(() => adapter.FileScannerSettings.SkipSmallFiles);
            Directory.CreateDirectory(Path.Combine(folder, "media", "shared"));
            other.AddFolders(new[] { service.GetObjectId(new MediaPath(new Uri(Path.Combine(folder, "media", "shared") + Path.DirectorySeparatorChar), true)) });
            WaitFor(() => adapter.Invoke(library => library.Entities.FolderConfiguration.Count()) == 1);
        }

        [Fact]
        public void FilesAreDeletedInTheBackground()
        {
            string one = CreateMediaFile("d1.jpg"), two = CreateMediaFile("d2.jpg");
            var completed = new List<int>();
            adapter.ErasingCompleted += (s, e) => { lock (completed) completed.Add(e.TaskId); };
            WaitFor(() => adapter.Invoke(library => library.FileEraser != null));
            int taskId = adapter.Invoke(library =>
            {
                AddFile(library, two);
                return MediaFile.DeleteFiles(library, new[] { AddFile(library, one) });
            });
            WaitFor(() => { lock (completed) return completed.Contains(taskId); });
            Assert.Equal(new[] { "d2" }, adapter.Invoke(library => library.Entities.File.Select(file => file.FileName).ToArray()));

            // A folder whose deletion was cut short is taken up again once, however many of its
            // files are still flagged.
            string three = CreateMediaFile("d3.jpg");
            var restarted = adapter.Invoke(library =>
            {
                AddFile(library, three);
                foreach (var file in library.Entities.File)
                    file.StateInternal |= (int)(FileStates.IsFileDeleting | FileStates.IsFolderDeleting);
                library.Save();
                return library.FileEraser.EraseAll(library).ToList();
            });
            WaitFor(() => { lock (completed) return completed.Contains(restarted.Single()); });
            Assert.Empty(adapter.Invoke(library => library.Entities.Folder.ToList()));
        }

        [Fact]
        public void SyncAppliesMovesAndStoresTheIndexes()
        {
            string before = CreateMediaFile("old.jpg");
            long key = adapter.Invoke(library => AddFile(library, before).PKFile);
            string after = Path.Combine(folder, "media", "new.jpg");
            System.IO.File.Move(before, after);
            service.RecordMove(before, after);
            var done = new ManualResetEvent(false);
            adapter.SmmSynchronize((s, e) => done.Set());
            Assert.True(done.WaitOne(20000));
            adapter.Invoke(library =>
            {
                Assert.Equal("new", MediaFile.GetFile(library.Entities, key).FileName);
                Assert.Equal(service.LastChangePathMapperIndex, library.ReadConfigurationValue("Gmds.PathMapperLastUpdate.Index", -1));
            });
        }

        [Fact]
        public void MetadataChangedByAnotherProgramReachesTheOpenLibrary()
        {
            string path = CreateMediaFile("m.mp3");
            long key = adapter.Invoke(library => AddFile(library, path).PKFile);
            service.WriteMetadata(new MediaPath(new Uri(path), false), new Dictionary<IPropertyKey, object> { { PropertyKeyFactory.Create(PredefinedPropertyKey.Rating), 3 } });
            Assert.Equal(3, adapter.Invoke(library => MediaFile.GetFile(library.Entities, key).Rating));
            Assert.Equal(service.LastChangeMetadataIndex, adapter.Invoke(library => library.ReadConfigurationValue(Configuration.LastMetadataUpdateIndexKey, 0)));

            var tags = PropertyKeyFactory.Create(PredefinedPropertyKey.pkStudioSmartTags);
            service.WriteMetadata(new MediaPath(new Uri(path), false), new Dictionary<IPropertyKey, object> { { tags, "Sea" } });
            Assert.Equal(new[] { "Sea" }, adapter.Invoke(library => Tag.GetTagsOfFile(library, key).Select(tag => tag.TagName).ToArray()));
            service.WriteMetadata(new MediaPath(new Uri(path), false), new Dictionary<IPropertyKey, object> { { tags, "" } });
            Assert.Empty(adapter.Invoke(library => Tag.GetTagsOfFile(library, key).ToList()));
        }

        [Fact]
        public void ChangedTagsAreWrittenBackToTheFile()
        {
            string path = CreateMediaFile("w.jpg");
            adapter.Invoke(library =>
            {
                var file = AddFile(library, path);
                Tag.AddTagsToFiles(library, new[] { file }, new[] { "Sea" }, TagTypeValue.UserTag);
                file.IsMetadataNeededWriteBack = true;
                library.Save();
            });
            var tags = PropertyKeyFactory.Create(PredefinedPropertyKey.pkStudioSmartTags);
            WaitFor(() => service.GetMetadata(new MediaPath(new Uri(path), false), null, DateTime.MinValue, GmdsUpdate.Sync).GeneralMetadata.GetString(tags) == "Sea");
            WaitFor(() => adapter.Invoke(library => library.Entities.File.Single().StateInternal & (int)(FileStates.MetadataNeedWriteBack | FileStates.MetadataWritingBack)) == 0);
        }
    }
}
