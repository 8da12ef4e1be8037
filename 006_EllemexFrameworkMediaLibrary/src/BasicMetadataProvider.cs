/*
 * Gathers basic metadata for an item URI: whether it exists, whether it is a folder, its size, its
 * creation and modification times, and a media kind guessed from the path's extension. Create
 * passes InternalCreate to OutOfProcess.Default.Invoke, and the URI constructor does the reading.
 * Local files are read through FileInfo, and other URIs through an INMDSDirEntryBasicInfo opened
 * by UriAccessFactory. COM and IO-related failures while reading leave IsExisting false instead of
 * propagating, and each stage runs inside a Profiler sample.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmBasics.Extensions;
using Ellemex.Framework.SmmBasics.Helper;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using Ellemex.Framework.Toolkit;
using NMDataServicesLib;

namespace Ellemex.Framework.MediaLibrary
{
	[Serializable]
	public class BasicMetadataProvider
	{
    public Uri ItemUri { get; protected set; }

    public bool IsFolder { get; protected set; }

    public long FileSize { get; protected set; }

    public DateTime FileCreationTime { get; protected set; }

    public DateTime FileModificationTime { get; protected set; }

    public bool IsExisting { get; protected set; }

    [MetadataIdentifier(UPnPMediaClass.MediaClass, ConverterType = typeof(UPnPMediaClassToMediaKindConverter))]
    public MediaKind MediaKind { get; protected set; }

    public static BasicMetadataProvider Create(Uri itemUri)
    {
      using (Profiler.CreateSample("BasicMetadataProvider"))
      {
        try
        {
          return OutOfProcess.Default.Invoke<Uri, BasicMetadataProvider>(InternalCreate, itemUri);
        }
        catch (Exception exception)
        {
          // Only remoting and invocation failures are absorbed, and they yield an empty provider:
          // ItemUri is null, IsExisting is false and the size is zero. Any other exception is
          // rethrown.
          if (exception is RemotingException || exception is TargetInvocationException)
          {
            return new BasicMetadataProvider();
          }
          throw;
        }
      }            
    }

    /// <summary>
    /// Static helper passed as the delegate to Invoke, so the remote side only needs the URI.
    /// </summary>
    private static BasicMetadataProvider InternalCreate(Uri itemUri)
    {
      return new BasicMetadataProvider(itemUri);
    }

    protected BasicMetadataProvider()
    { }

    protected BasicMetadataProvider(Uri itemUri)
    {
      if (itemUri == null)
      {
        throw new ArgumentNullException("itemUri");
      }

      ItemUri = itemUri;

      // Retrieval swallows COM and IO errors, so MediaKind is still set after a failed read; any
      // other error aborts construction.
      RetrieveBasicMetaData();

      MediaKind = FileExtensions.GuessMediaKindByExtension(itemUri.LocalPath);
    }

    /// <summary>
    /// Sets only the time and size; every other property keeps its default.
    /// </summary>
    protected BasicMetadataProvider(DateTime fileModificationTime, long fileSize)
    {
      FileModificationTime = fileModificationTime;
      FileSize = fileSize;
    }

    private void RetrieveBasicMetaData()
    {
      if (ItemUri == null)
      {
        return;
      }

      using (CreateSample("MetaDataProvider.RetrieveBasicMetaData"))
      {
        try
        {
          if (ItemUri.IsFile)
          {
            FileInfo fileInfo = new FileInfo(ItemUri.LocalPath);

            IsExisting = fileInfo.Exists || Directory.Exists(fileInfo.FullName);

            // A missing path reports the Directory flag from FileAttributes -1 (all bits set), so
            // IsFolder can be true when IsExisting is false. A folder has no length of its own.
            IsFolder = (fileInfo.Attributes & FileAttributes.Directory) != 0;
            // For a missing path that reports the Directory flag, Length throws
            // FileNotFoundException, which the catch below handles.
            FileSize = IsFolder && IsExisting ? 0 : fileInfo.Length;

            FileCreationTime = fileInfo.SafeCreationTimeUtc();
            FileModificationTime = fileInfo.SafeLastWriteTimeUtc();
          }
          else
          {
            INMDSDirEntryBasicInfo entryBasicInfo =
              UriAccessFactory.OpenUriAs<INMDSDirEntryBasicInfo>(ItemUri);
            // Set before the null check, so a null entry still counts as existing, with zero size
            // and default times.
            IsExisting = true;

            if (entryBasicInfo != null)
            {
              NMDS_DIR_ENTRY_ATTRS attributes = (NMDS_DIR_ENTRY_ATTRS)entryBasicInfo.GetAttributes();
              IsFolder = (attributes & NMDS_DIR_ENTRY_ATTRS.NMDS_DIR_ENTRY_FOLDER) != 0;

              NMDSInt64 size = entryBasicInfo.GetFileSize();

              // Joins the two 32-bit halves. lLow is cast to uint so a negative low word is not
              // sign-extended: lHigh 1 and lLow -1 give 4294967296 + 4294967295 = 8589934591.
              FileSize = (long)size.lHigh << 0x20;
              FileSize += (uint)size.lLow;

              NMDSTimeStamp creationTime;
              NMDSTimeStamp lastWriteTime;
              NMDSTimeStamp accessTime;
              entryBasicInfo.GetFileTimes(out creationTime, out lastWriteTime, out accessTime);

              // The halves are joined the same way into FILETIME ticks; values outside DateTime's
              // range fall back to MinValue.
              try
              {
                FileCreationTime = DateTime.FromFileTimeUtc(((long)creationTime.lHigh << 0x20) + (uint)creationTime.lLow);
              }
              catch (ArgumentOutOfRangeException)
              {
                FileCreationTime = DateTime.MinValue;
              }
                
              try
              {
                FileModificationTime = DateTime.FromFileTimeUtc(((long)lastWriteTime.lHigh << 0x20) + (uint)lastWriteTime.lLow);
              }
              catch (ArgumentOutOfRangeException)
              {
                FileModificationTime = DateTime.MinValue;
              }
            }
          }
        }
        catch (Exception e)
        {
          // Cleared before deciding whether to rethrow, so any failure leaves the item marked
          // missing.
          IsExisting = false;
          if (e.IsComException() || e.IsIORelatedException())
          {
            return;
          }
          throw;
        }
      }
    }

    protected IDisposable CreateSample(string prefix)
    {
      // Dereferences ItemUri, which is why RetrieveBasicMetaData checks it for null first. The
      // sample name is the prefix plus the upper-cased extension, including its dot: "song.mp3"
      // adds ".MP3", and a path with no extension adds nothing.
      string fileExtension = ItemUri.IsFile ? Path.GetExtension(ItemUri.LocalPath).ToUpperInvariant() : "UNKNOWN";
      return Profiler.CreateSample(prefix + fileExtension);
    }
	}
}
