using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmBasics.Extensions;
using Ellemex.Framework.SmmContracts.MediaLibrary;

namespace Ellemex.Framework.SmmBasics
{
    public static class PropertyKeyFactory
    {
        private class PropertyKey : IPropertyKey
        {
            public PredefinedPropertyKey Key { get; set; }

            public override bool Equals(object obj)
            {
                IPropertyKey other = obj as IPropertyKey;
                return other != null && other.Key == Key;
            }

            public override int GetHashCode()
            {
                return Key.GetHashCode();
            }
        }

        public static IPropertyKey Create(PredefinedPropertyKey key)
        {
            return new PropertyKey { Key = key };
        }
    }

    /// <summary>
    /// A volume, known by the root path it is mounted at; its label is that root.
    /// </summary>
    public class VolumeDescriptor : IVolumeDescriptor
    {
        public const string RootPathProperty = "NMDS.Vid.RootPath";

        private readonly string rootPath;

        private VolumeDescriptor(string rootPath)
        {
            this.rootPath = rootPath;
        }

        public string VolumeLabel { get { return rootPath; } }

        public string GetPropertyValue(string name)
        {
            return name == RootPathProperty ? rootPath : null;
        }

        public MatchingScore CompareTo(IVolumeDescriptor other)
        {
            return other != null && string.Equals(other.GetPropertyValue(RootPathProperty), rootPath, StringComparison.OrdinalIgnoreCase)
                ? MatchingScore.Exact : MatchingScore.NoMatch;
        }

        public string Serialize()
        {
            return rootPath;
        }

        public static IVolumeDescriptor Deserialize(string serialized)
        {
            return string.IsNullOrEmpty(serialized) ? null : new VolumeDescriptor(serialized);
        }

        /// <summary>
        /// The volume at a drive's root, or null when no such root exists.
        /// </summary>
        public static IVolumeDescriptor TryFromDriveName(string driveName)
        {
            return !string.IsNullOrEmpty(driveName) && Directory.Exists(driveName) ? new VolumeDescriptor(driveName) : null;
        }
    }

    /// <summary>
    /// A file or folder, as a URI or as a path on a volume; the path on the volume starts with a
    /// separator (\Music\a.mp3 on C:).
    /// </summary>
    public class MediaPath : IMediaPath
    {
        private readonly Uri uri;

        public MediaPath(Uri uri, bool isDirectory)
        {
            this.uri = uri;
            IsDirectory = isDirectory;
            if (uri.IsFile)
            {
                string root = Path.GetPathRoot(uri.LocalPath);
                Volume = VolumeDescriptor.TryFromDriveName(root);
                PathOnVolume = uri.LocalPath.Substring(root.TrimEnd(Path.DirectorySeparatorChar).Length);
            }
        }

        public MediaPath(IVolumeDescriptor volume, string pathOnVolume, bool isDirectory)
        {
            Volume = volume;
            PathOnVolume = pathOnVolume;
            IsDirectory = isDirectory;
            if (volume != null)
                uri = new Uri(volume.GetPropertyValue(VolumeDescriptor.RootPathProperty).TrimEnd(Path.DirectorySeparatorChar) + pathOnVolume);
        }

        public IVolumeDescriptor Volume { get; private set; }
        public string PathOnVolume { get; private set; }
        public bool IsDirectory { get; private set; }

        public Uri FindUri()
        {
            return uri;
        }

        public virtual bool IsExisting()
        {
            return uri != null && uri.IsFile && (IsDirectory ? Directory.Exists(uri.LocalPath) : System.IO.File.Exists(uri.LocalPath));
        }

        public virtual DateTime TryGetLastWriteTimeUtc()
        {
            return IsExisting() ? new FileInfo(uri.LocalPath).SafeLastWriteTimeUtc() : DateTime.MinValue;
        }

        public override string ToString()
        {
            return uri == null ? PathOnVolume : uri.ToString();
        }

        public static string EscapePath(string path)
        {
            return path == null ? null : Uri.EscapeDataString(path);
        }

        public static IMediaPath CreateFromWindowsPath(IVolumeDescriptor volume, string path, bool isDirectory)
        {
            return new MediaPath(volume, path, isDirectory);
        }
    }

    public class MediaPathFactory
    {
        public IMediaPath CreateFromWindowsPath(IVolumeDescriptor volume, string path, bool isDirectory)
        {
            return MediaPath.CreateFromWindowsPath(volume, path, isDirectory);
        }

        public IMediaPath CreateFromFullPath(string path, bool isDirectory)
        {
            return new MediaPath(new Uri(Path.GetFullPath(path)), isDirectory);
        }
    }

    /// <summary>
    /// A foreground thread that runs a Dispatcher until it is disposed. Invoke waits for the
    /// call on that thread and passes on what it throws.
    /// </summary>
    public class ForegroundThreadWithDispatcher : IDisposable
    {
        public ForegroundThreadWithDispatcher(string name, ApartmentState apartmentState)
        {
            var ready = new ManualResetEvent(false);
            Thread = new Thread(() =>
            {
                Dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                // A frame of this thread's own: Mono's Dispatcher.Run pushes one frame that all
                // threads share, so a second dispatcher thread could not run. Shutdown ends it.
                Dispatcher.PushFrame(new DispatcherFrame());
                EventHandler<EventArgs> terminated = Terminated;
                if (terminated != null)
                    terminated(this, EventArgs.Empty);
            }) { Name = name };
            Thread.SetApartmentState(apartmentState);
            Thread.Start();
            ready.WaitOne();
        }

        public event EventHandler<EventArgs> Terminated;

        public Dispatcher Dispatcher { get; private set; }
        public Thread Thread { get; private set; }

        public bool CheckAccess()
        {
            return Thread == Thread.CurrentThread;
        }

        public void Invoke(DispatcherPriority priority, Action action)
        {
            Invoke(priority, () => { action(); return 0; });
        }

        public TResult Invoke<TResult>(DispatcherPriority priority, Func<TResult> func)
        {
            return Dispatcher.InvokeAndWait(priority, func);
        }

        public DispatcherOperation BeginInvoke(Delegate method)
        {
            return BeginInvoke(DispatcherPriority.Normal, method);
        }

        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Delegate method)
        {
            return Dispatcher.BeginInvoke(priority, method);
        }

        /// <summary>
        /// Shuts the dispatcher down from its own thread and waits for the thread to end.
        /// </summary>
        public void Dispose()
        {
            BeginInvoke(DispatcherPriority.Send, new Action(Dispatcher.InvokeShutdown));
            if (!CheckAccess())
                Thread.Join();
        }
    }

    public enum MetadataSource { Shell, Extended }

    /// <summary>
    /// Names the metadata keys a property or method of a metadata target is filled from, in order of
    /// preference, with an optional converter of the value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false)]
    public class MetadataIdentifierAttribute : Attribute
    {
        public MetadataIdentifierAttribute(params PredefinedPropertyKey[] keys)
        {
            Keys = keys;
        }

        public PredefinedPropertyKey[] Keys { get; private set; }
        public MetadataSource Source { get; set; }
        public Type ConverterType { get; set; }
    }

    public static class UPnPMediaClass
    {
        public const PredefinedPropertyKey MediaClass = PredefinedPropertyKey.UpnpMediaClass;
    }

    public interface IMetadataValueConverter
    {
        object Convert(object value);
    }

    public interface IMetadataValueConverterWithKey : IMetadataValueConverter
    {
        object Convert(object value, IPropertyKey key);
    }

    /// <summary>
    /// A UPnP media class ("object.item.imageItem.photo", ...) to the media kind.
    /// </summary>
    public class UPnPMediaClassToMediaKindConverter : IMetadataValueConverter
    {
        public object Convert(object value)
        {
            string mediaClass = value as string ?? "";
            if (mediaClass.StartsWith("object.item.imageItem")) return MediaKind.Picture;
            if (mediaClass.StartsWith("object.item.audioItem")) return MediaKind.Music;
            if (mediaClass.StartsWith("object.item.videoItem")) return MediaKind.Video;
            return MediaKind.Undetermined;
        }
    }

    public struct Dimension
    {
        public int Width;
        public int Height;
    }

    /// <summary>
    /// Measures how long a named piece of work takes and traces it.
    /// </summary>
    public static class Profiler
    {
        private class Sample : IDisposable
        {
            private readonly string name;
            private readonly Stopwatch watch = Stopwatch.StartNew();

            public Sample(string name) { this.name = name; }

            public void Dispose()
            {
                Trace.WriteLine(name + ": " + watch.ElapsedMilliseconds + " ms");
            }
        }

        public static IDisposable CreateSample(string name)
        {
            return new Sample(name);
        }
    }

    /// <summary>
    /// Runs work that may crash its host apart from the caller. Here it runs in this process.
    /// </summary>
    public class OutOfProcess
    {
        public static readonly OutOfProcess Default = new OutOfProcess();

        public TResult Invoke<TArg, TResult>(Func<TArg, TResult> func, TArg argument)
        {
            return func(argument);
        }
    }

    public static class FileExtensions
    {
        private static readonly Dictionary<string, MediaKind> kinds = new Dictionary<string, MediaKind>(StringComparer.OrdinalIgnoreCase);

        static FileExtensions()
        {
            foreach (string e in new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".heic" }) kinds[e] = MediaKind.Picture;
            foreach (string e in new[] { ".mp3", ".wma", ".wav", ".flac", ".m4a", ".ogg", ".aac" }) kinds[e] = MediaKind.Music;
            foreach (string e in new[] { ".mp4", ".avi", ".mov", ".wmv", ".mkv", ".mpg", ".mpeg", ".m4v" }) kinds[e] = MediaKind.Video;
        }

        public static MediaKind GuessMediaKindByExtension(string path)
        {
            MediaKind kind;
            return kinds.TryGetValue(Path.GetExtension(path) ?? "", out kind) ? kind : MediaKind.Undetermined;
        }
    }
}

namespace Ellemex.Framework.SmmBasics.Extensions
{
    public static class FileInfoExtensions
    {
        public static DateTime SafeCreationTimeUtc(this FileInfo file)
        {
            try { return file.CreationTimeUtc; }
            catch (IOException) { return DateTime.MinValue; }
        }

        public static DateTime SafeLastWriteTimeUtc(this FileInfo file)
        {
            try { return file.LastWriteTimeUtc; }
            catch (IOException) { return DateTime.MinValue; }
        }
    }
}

namespace Ellemex.Framework.SmmBasics
{
    public static class MediaPathExtensions
    {
        /// <summary>
        /// The URI of the path with the file name as the file system spells it.
        /// </summary>
        public static Uri FindUriRealFileName(this IMediaPath path)
        {
            Uri uri = path.FindUri();
            if (uri == null || !uri.IsFile || !System.IO.File.Exists(uri.LocalPath))
                return uri;
            string folder = Path.GetDirectoryName(uri.LocalPath);
            foreach (string candidate in Directory.GetFiles(folder))
                if (string.Equals(Path.GetFileName(candidate), Path.GetFileName(uri.LocalPath), StringComparison.OrdinalIgnoreCase))
                    return new Uri(candidate);
            return uri;
        }
    }
}

namespace Ellemex.Framework.SmmBasics.Helper
{
    public static class UriAccessFactory
    {
        /// <summary>
        /// Opens the entry a URI names as the data services object of type T.
        /// </summary>
        public static T OpenUriAs<T>(Uri uri) where T : class
        {
            return new NMDataServicesLib.DirEntryBasicInfoClass(uri) as T;
        }
    }
}

namespace Ellemex.Framework.SmmBasics
{
    public static class DispatcherExtensions
    {
        /// <summary>
        /// Runs the function on the dispatcher's thread and waits for it; what it throws is thrown
        /// here. On that thread itself the function runs at once.
        /// </summary>
        public static TResult InvokeAndWait<TResult>(this Dispatcher dispatcher, DispatcherPriority priority, Func<TResult> func)
        {
            if (dispatcher.CheckAccess())
                return func();
            TResult result = default(TResult);
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                dispatcher.BeginInvoke(priority, new Action(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }));
                done.WaitOne();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }
    }
}
