namespace Ellemex.Framework.MediaLibrary
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using Ellemex.Framework.MediaLibrary.Extensions;
  using Ellemex.Framework.SmmBasics;

  /// <summary>
  /// Resets all files with a state of extract thumbnail to extract thumbnail async 
  /// after startup to allow us to process these files into the correct extraction iteration.
  /// </summary>
  internal class ResetThumbnailStateTask : Task
  {
    /// <summary>
    /// The amount of items to query directly.
    /// </summary>
    private const int queryChunkSize = 1024;

    /// <summary>
    /// The amount of items to update before saving.
    /// </summary>
    private const int saveChunkSize = 32;

    /// <summary>
    /// The library.
    /// </summary>
    private readonly MediaLibrary library;

    /// <summary>
    /// The active stage, or null when the task is finished.
    /// </summary>
    private Action activeSubTask;

    /// <summary>
    /// The process enumerator instance.
    /// </summary>
    private IEnumerator<File> processEnumerator;

    /// <summary>
    /// Initializes a new instance of the <see cref="ResetThumbnailStateTask"/> class.
    /// </summary>
    /// <param name="library">
    /// The library.
    /// </param>
    public ResetThumbnailStateTask(MediaLibrary library)
      : base(TaskPriority.High)
    {
      this.library = library;
      this.activeSubTask = this.QueryItems;
    }

    /// <summary>
    /// Processes the next chunk of the task.
    /// </summary>
    /// <returns>
    /// True, if there's more to be done, false if we're finished.
    /// </returns>
    protected override bool ProcessChunk()
    {
      if (this.activeSubTask != null)
      {
        this.activeSubTask();
      }

      return this.activeSubTask != null;
    }

    #region Stages

    /// <summary>
    /// Queries all items with the given state.
    /// </summary>
    private void QueryItems()
    {
      var enlist = library.Invoke<List<File>>(
        (MediaLibrary mediaLibrary) =>
          {
            // Each query starts again from the first matching rows, so progress depends on updated
            // files no longer matching this filter. Otherwise the same chunk would be fetched
            // again every round.
            var files
                = mediaLibrary.Entities.File.Where((File file) => file.ThumbnailStateInternal == 4);

            var fileList = files.Take(ResetThumbnailStateTask.queryChunkSize).ToList();

            return fileList;
          });

      // No matching files left clears the stage, and ProcessChunk then reports the task as
      // finished.
      if (enlist.Count == 0)
      {
        this.activeSubTask = null;
        return;
      }

      // The enumerator from the previous batch is replaced here, so it is released first.
      if (this.processEnumerator != null)
      {
        this.processEnumerator.Dispose();
      }

      this.processEnumerator = enlist.GetEnumerator();

      // A batch of up to 1024 files is written out 32 at a time, which gives 32 saves per full
      // batch.
      this.activeSubTask = this.UpdateMediaLibrary;
    }

    /// <summary>
    /// The update media library.
    /// </summary>
    private void UpdateMediaLibrary()
    {
      // Pulls up to saveChunkSize items from the shared enumerator, continuing where the last
      // chunk stopped.
      var chunk = this.processEnumerator.Take(saveChunkSize);

      // An exhausted batch sends the task back to query the next set of matching files.
      if (!chunk.Any())
      {
        this.activeSubTask = this.QueryItems;
        return;
      }

      this.library.Invoke((MediaLibrary mediaLibrary) =>
        {
          foreach (var file in chunk)
          {
            file.ThumbnailState = ThumbnailState.ExtractAsynchronously;
          }

          // Saves once per chunk rather than once per file.
          mediaLibrary.Save();
        });
    }
    #endregion

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      // Managed resources are released only on explicit disposal.
      if (disposing && this.processEnumerator != null)
      {
        this.processEnumerator.Dispose();
        this.processEnumerator = null;
      }
    }

    public override string ToString()
    {
      return "Smm.ResetThumbnailStateTask" + string.Format(CultureInfo.CurrentCulture, " [{0}]", this.activeSubTask != null ? this.activeSubTask.Method.Name : "?");
    }
  }
}
