/*
 * Drives the library through an adapter whose Invoke runs a lambda against the MediaLibrary, and
 * prints the FilesChanged and ErasingCompleted events it raises. The steps run in order. Each
 * background step is awaited through a ManualResetEvent before its result is read back.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ellemex.Framework.MediaLibrary;
using Ellemex.Framework.MediaLibrary.FolderManagement;
using Ellemex.Framework.MediaLibrary.Helper;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmService;
using File = Ellemex.Framework.MediaLibrary.File;

// Usage: MediaLibraryExample.exe <folder>
// Opens a library in the folder, catalogues two files, tags them, makes a playlist, indexes the
// folder, reads metadata, syncs a rename with the metadata service and deletes a file in the
// background, printing what it reads back.
class ExampleAdapter : LibraryAdapter
{
    /// <summary>
    /// One MetadataService instance fills two constructor arguments and is also given to the
    /// thumbnail store, whose name is the library prefix plus .thumbnails.
    /// </summary>
    public ExampleAdapter(string prefix, MetadataService service)
        : base(prefix, false, LibraryFeatures.FileScanning | LibraryFeatures.FolderManagement, new SimpleIpc(), service,
            new ThumbnailStore(prefix + ".thumbnails", service), service, new SharedIndexedFolderSettings(new SharedIndexedFolderSettings.Store()))
    {
    }
}

static class Program
{
    /// <summary>
    /// Makes sure the drive and folder records exist, then creates the file record with id 0 and
    /// its size read from disk. It saves after adding and again after UpdateMetadata, so the second
    /// Save writes what UpdateMetadata set.
    /// </summary>
    static File AddFile(MediaLibrary library, string path)
    {
        var drive = library.ForceDrive(LibraryPathHelper.GetLocalDriveNamePart(path), null);
        var folder = library.ForceFolder(drive, LibraryPathHelper.GetFolderNamePart(new Uri(path)));
        // Both files get the kind picture, the mp3 included.
        var file = File.CreateFile(0, folder.PKFolder, Path.GetFileNameWithoutExtension(path), Path.GetExtension(path), new FileInfo(path).Length,
            DateTime.UtcNow, DateTime.UtcNow, "picture", "", Guid.NewGuid().ToString(), DateTime.UtcNow);
        library.Entities.AddToFile(file);
        library.Save();
        file.UpdateMetadata();
        library.Save();
        return file;
    }

    static void Main(string[] args)
    {
        string media = Path.GetFullPath(Path.Combine(args[0], "media"));
        Directory.CreateDirectory(media);
        // The files hold short text, not real media data.
        System.IO.File.WriteAllText(Path.Combine(media, "beach.jpg"), "picture");
        System.IO.File.WriteAllText(Path.Combine(media, "song.mp3"), "music");
        var service = new MetadataService();
        var adapter = new ExampleAdapter(Path.Combine(Path.GetFullPath(args[0]), "library"), service);
        // Handlers are attached before any work so no event is missed.
        adapter.FilesChanged += (s, e) => Console.WriteLine("files added: " + string.Join(", ", e.Added.Select(f => f.FileName + f.Extension)));
        var erased = new ManualResetEvent(false);
        adapter.ErasingCompleted += (s, e) => { Console.WriteLine("background delete done, task " + e.TaskId); erased.Set(); };

        adapter.Invoke(library =>
        {
            var beach = AddFile(library, Path.Combine(media, "beach.jpg"));
            var song = AddFile(library, Path.Combine(media, "song.mp3"));
            Console.WriteLine("metadata: " + song.Title + " (" + MetadataProvider.Create(song.Uri).MimeType + ")");
            Tag.AddTagsToFiles(library, new[] { beach, song }, new[] { "Holiday" }, TagTypeValue.UserTag);
            Console.WriteLine("tags: " + string.Join(", ", Tag.GetAllTags(library).Select(t => t.TagName + " x" + t.TagOccurrence)));
            var playlist = Playlist.CreateNewPlaylist(library.Entities, "Trip", PlaylistType.NormalList, AlbumSortingMode.Manually);
            playlist.AddFiles(new[] { song.PKFile, beach.PKFile });
            library.Save();
            Console.WriteLine("playlist: " + string.Join(", ", library.Entities.PlaylistFile.Where(p => p.FKPlaylist == playlist.PKPlaylist).OrderBy(p => p.Position).ToList().Select(p => p.File.FileName)));
            library.IndexedFolders.Add(new IndexedFolder(media));
            library.IndexedFolders.SaveChanges(true);
            Console.WriteLine("indexed: " + library.IndexedFolders.Single().FolderPath);
        });

        System.IO.File.Move(Path.Combine(media, "song.mp3"), Path.Combine(media, "tune.mp3"));
        // The move is made on disk first, then reported with the old and new paths; the
        // SmmSynchronize callback releases the wait, so names are read only after the sync.
        service.RecordMove(Path.Combine(media, "song.mp3"), Path.Combine(media, "tune.mp3"));
        var synced = new ManualResetEvent(false);
        adapter.SmmSynchronize((s, e) => synced.Set());
        synced.WaitOne();
        Console.WriteLine("after sync: " + string.Join(", ", adapter.Invoke(library => library.Entities.File.Select(f => f.FileName).ToList())));

        // The deletion finishes after this call returns, so the names are read only after
        // ErasingCompleted sets the event.
        adapter.Invoke(library => File.DeleteFiles(library, library.Entities.File.Where(f => f.FileName == "beach").ToList()));
        erased.WaitOne();
        Console.WriteLine("left: " + string.Join(", ", adapter.Invoke(library => library.Entities.File.Select(f => f.FileName).ToList())));
        adapter.Close();
    }
}
