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
        }

        [Fact]
        public void ThumbnailsAreMadeForLargePicturesOnly()
        {
            string large = CreatePicture("large.png", 300, 200), small = CreatePicture("small.png", 20, 20);
            adapter.Invoke(library =>
            {
                var file = AddFile(library, large);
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
            reopened.Close();
        }
    }
}
