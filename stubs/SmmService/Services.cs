// Stand-ins for the parts of the product's metadata service program that the media library talks
// to (see MetadataService.cs): thumbnails kept in a folder, IPC between the libraries of this
// process, and the shared indexer settings held in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Framework.SmmService
{
    /// <summary>
    /// Thumbnails as PNG files in a folder, one per object and size, dated like their source.
    /// </summary>
    public class ThumbnailStore : IGlobalStreamThumbnailProvider
    {
        private readonly string folder;
        private readonly IObjectIdPathMapper mapper;

        public ThumbnailStore(string folder, IObjectIdPathMapper mapper)
        {
            this.folder = folder;
            this.mapper = mapper;
            Directory.CreateDirectory(folder);
        }

        public string GetThumbnailPath(IMediaObjectId objectId, ThumbnailSize size)
        {
            return Path.Combine(folder, objectId.FolderId + "_" + objectId.BaseName + "." + size + ".png");
        }

        /// <summary>
        /// Scales the picture down to each size; false for a file that is no picture. The work is
        /// done before it returns, so the result is never in doubt.
        /// </summary>
        public bool CreateThumbnails(ThumbnailQuery query, out GtnpCourse course)
        {
            course = GtnpCourse.Ok;
            string source = mapper.GetPathToObject(query.ObjectId).FindUri().LocalPath;
            Image image;
            try
            {
                image = Image.FromFile(source);
            }
            catch (OutOfMemoryException)
            {
                return false;
            }
            using (image)
                foreach (ThumbnailSize size in query.Sizes)
                {
                    int edge = size == ThumbnailSize.Size_216x216_CenterCut ? 216 : size == ThumbnailSize.Size_128x128_CenterCut ? 128 : size == ThumbnailSize.Large ? 256 : 64;
                    double scale = Math.Min(1, (double)edge / Math.Max(image.Width, image.Height));
                    using (var thumbnail = new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                        thumbnail.Save(GetThumbnailPath(query.ObjectId, size), ImageFormat.Png);
                    File.SetLastWriteTimeUtc(GetThumbnailPath(query.ObjectId, size), query.FileModificationTime);
                }
            return true;
        }

        public bool IsThumbnailExisting(IMediaPath path, ThumbnailSize size, DateTime lastWriteTimeUtc)
        {
            string file = GetThumbnailPath(mapper.GetObjectId(path), size);
            return File.Exists(file) && File.GetLastWriteTimeUtc(file) == lastWriteTimeUtc;
        }

        public void PutThumbnail(MediaObjectId objectId, ThumbnailSize size, DateTime lastWriteTimeUtc, Stream thumbnail)
        {
            string file = GetThumbnailPath(objectId, size);
            using (var target = File.Create(file))
                thumbnail.CopyTo(target);
            File.SetLastWriteTimeUtc(file, lastWriteTimeUtc);
        }
    }

    /// <summary>
    /// One end of the IPC: every message is delivered, on a pool thread, to the subscribers of
    /// every end of this process, the sender's own included.
    /// </summary>
    public class SimpleIpc : ISimpleIpc
    {
        private class MessageEventArgs : ISimpleIpcEventArgs
        {
            public SimpleIpcMessage Message { get; set; }
            public int SenderId { get; set; }
        }

        private static readonly List<SimpleIpc> ends = new List<SimpleIpc>();
        private static int lastSenderId;

        public SimpleIpc()
        {
            SenderId = Interlocked.Increment(ref lastSenderId);
            lock (ends)
                ends.Add(this);
        }

        public event IpcMessageReceivedEventHandler MessageReceived;

        public int SenderId { get; private set; }

        public void Broadcast(SimpleIpcMessage message)
        {
            SimpleIpc[] receivers;
            lock (ends)
                receivers = ends.ToArray();
            var args = new MessageEventArgs { Message = message, SenderId = SenderId };
            foreach (SimpleIpc receiver in receivers)
            {
                IpcMessageReceivedEventHandler handler = receiver.MessageReceived;
                if (handler != null)
                    ThreadPool.QueueUserWorkItem(state => handler(receiver, args));
            }
        }
    }

    /// <summary>
    /// The indexer settings that the processes share: a store in memory, and a copy of it in each
    /// process that Retrieve refreshes. Every write goes to the store, raises its version and tells
    /// the other copies.
    /// </summary>
    public class SharedIndexedFolderSettings : ISharedIndexedFolderSettings, ISharedDataStoreObject
    {
        public class Store
        {
            internal readonly object Sync = new object();
            internal readonly List<SharedIndexedFolderSettings> Copies = new List<SharedIndexedFolderSettings>();
            internal int Version;
            internal bool IndexSmallFiles = true;
            internal bool IncludeWindowsLibrary;
            internal List<MediaObjectId> FolderIds = new List<MediaObjectId>();
        }

        private readonly Store store;
        private bool indexSmallFiles;
        private bool includeWindowsLibrary;
        private List<MediaObjectId> folderIds;

        public SharedIndexedFolderSettings(Store store)
        {
            this.store = store;
            lock (store.Sync)
                store.Copies.Add(this);
            Retrieve();
        }

        public event EventHandler DataChanged;

        public int DataVersion { get; private set; }

        /// <summary>
        /// The version of a store that nobody has written yet.
        /// </summary>
        public int FreshDataVersion { get { return 0; } }

        public bool IndexSmallFiles
        {
            get { return indexSmallFiles; }
            set { Write(() => store.IndexSmallFiles = value); }
        }

        public bool IncludeWindowsLibrary
        {
            get { return includeWindowsLibrary; }
            set { Write(() => store.IncludeWindowsLibrary = value); }
        }

        public IEnumerable<IMediaObjectId> FolderIds
        {
            get { return folderIds; }
        }

        public void AddFolders(IEnumerable<MediaObjectId> ids)
        {
            Write(() => store.FolderIds.AddRange(ids.Where(id => !store.FolderIds.Contains(id))));
        }

        public void RemoveFolder(MediaObjectId id)
        {
            Write(() => store.FolderIds.Remove(id));
        }

        public void Retrieve()
        {
            lock (store.Sync)
            {
                DataVersion = store.Version;
                indexSmallFiles = store.IndexSmallFiles;
                includeWindowsLibrary = store.IncludeWindowsLibrary;
                folderIds = store.FolderIds.ToList();
            }
        }

        private void Write(Action change)
        {
            SharedIndexedFolderSettings[] others;
            lock (store.Sync)
            {
                change();
                store.Version++;
                others = store.Copies.Where(copy => copy != this).ToArray();
            }
            Retrieve();
            foreach (SharedIndexedFolderSettings other in others)
            {
                EventHandler handler = other.DataChanged;
                if (handler != null)
                    handler(other, EventArgs.Empty);
            }
        }
    }
}
