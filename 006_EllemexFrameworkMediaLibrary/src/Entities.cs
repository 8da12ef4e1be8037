/*
 * Entity Framework ObjectContext for the media library database: it exposes one lazily created
 * ObjectSet per entity set, AddTo helpers for each set, and a Save method that replaces
 * SaveChanges. Save first takes a snapshot of the pending Added, Modified and Deleted entries,
 * grouped by entity type and then by state. It then calls the base SaveChanges in a loop. A
 * conflicting entry, or a failed insert, is handed to RemoveFromContext and dropped from the
 * snapshot before the next attempt, and an SQLite busy error is retried for up to three minutes.
 * After the loop, what is left in the snapshot is reported to the owning MediaLibrary per entity
 * kind, and a Commit message is broadcast over its SimpleIpc if one is set. MediaLibrary must be
 * assigned before Save runs with pending changes, because the reporting goes through it.
 */
namespace Ellemex.Framework.MediaLibrary
{
    using System.Data;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Collections.Generic;
    using System;
    using System.Linq;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Data.SQLite;
    using Ellemex.Framework.SmmContracts;
    using System.Threading;

    using Ellemex.Framework.MediaLibrary.Helper;
    /// <summary>
    /// Suppresses the class-coupling analysis rule because the context references every entity type
    /// of the model.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Classes from objectModel are included.(Generated on T4)")]
    public class Entities : ObjectContext
    {
        /// <summary>
        /// Raised with Interlocked on entry to Save and lowered in its finally block, so it holds
        /// the number of Save calls in progress on any thread, including calls that return early or
        /// throw.
        /// </summary>
        private int saveChangesAccessCounter = 0;

        /// <summary>
        /// Backing fields for the entity set properties below; each one stays null until its
        /// property is first read.
        /// </summary>
        private ObjectSet<Drive> _Drive;
        private ObjectSet<File> _File;
        private ObjectSet<Folder> _Folder;
        private ObjectSet<Playlist> _Playlist;
        private ObjectSet<PlaylistFile> _PlaylistFile;
        private ObjectSet<Slideshow> _Slideshow;
        private ObjectSet<SlideshowFile> _SlideshowFile;
        private ObjectSet<FileGroupedByMediaKindView> _FileGroupedByMediaKindView;
        private ObjectSet<FolderConfiguration> _FolderConfiguration;
        private ObjectSet<Configuration> _Configuration;
        private ObjectSet<Property> _Property;
        private ObjectSet<Face> _Face;
        private ObjectSet<Person> _Person;
        private ObjectSet<FaceGroup> _FaceGroup;
        private ObjectSet<FaceGroupPerson> _FaceGroupPerson;
        private ObjectSet<Tag> _Tag;
        private ObjectSet<FileTag> _FileTag;
        private ObjectSet<FileTag2> _FileTag2;
        private ObjectSet<SmartAlbum> _SmartAlbum;
        private ObjectSet<SmartAlbumTag> _SmartAlbumTag;

        /// <summary>
        /// Owner of this context. Save writes LastUpdate on it, sends the change reports and IPC
        /// broadcast through it, and CheckAccess and VerifyAccess delegate to it.
        /// </summary>
        public MediaLibrary MediaLibrary { get; set; }

        /// <summary>
        /// The supported save path; the SaveChanges overloads of this class throw. When no entry is
        /// Added, Modified or Deleted, Save returns early and LastUpdate, the reports and the IPC
        /// broadcast are all left untouched.
        /// </summary>
        public void Save()
        {
            try
            {
                // The finally block at the end balances this increment on every exit path,
                // including the early return when nothing is pending.
                Interlocked.Increment(ref saveChangesAccessCounter);
                EntityBase entity;
                // Deleted entries still carry their entity at this point, so the IsDeleted flag is
                // set before the save removes them. Entities that are not EntityBase are skipped,
                // and entities already flagged are not written again.
                foreach (ObjectStateEntry stateEntry in this.ObjectStateManager.GetObjectStateEntries(EntityState.Deleted))
                {
                    entity = stateEntry.Entity as EntityBase;
                    if (entity != null && !entity.IsDeleted)
                    {
                        entity.IsDeleted = true; //Marking deleted entities
                    }
                }

                // The state flags are combined, so one query returns every pending entry;
                // Unchanged and Detached entries are excluded.
                var entryStates = ObjectStateManager.GetObjectStateEntries(EntityState.Added | EntityState.Deleted | EntityState.Modified);

                // An empty query here means nothing is pending, so no save attempt, timestamp or
                // notification happens.
                if (!entryStates.Any())
                {
                    //Nothing needs to be saved.
                    return;
                }

                // Groups the pending entries by the runtime type of their entity, and each line
                // below then splits one type by state. The snapshot must be taken before saving,
                // because a successful base SaveChanges accepts the changes and the entries no
                // longer show these states afterwards.
                var newAndModifiedEntities = entryStates.ToLookup(stateEntry => stateEntry.Entity.GetType());

                var newAndModifiedFiles = newAndModifiedEntities.TryGetValues(typeof(File)).ToLookup(stateEntry => stateEntry.State, stateEntry => (File)stateEntry.Entity);
                var newAndModifiedFolders = newAndModifiedEntities.TryGetValues(typeof(Folder)).ToLookup(stateEntry => stateEntry.State, stateEntry => (Folder)stateEntry.Entity);
                var newAndModifiedDrives = newAndModifiedEntities.TryGetValues(typeof(Drive)).ToLookup(stateEntry => stateEntry.State, stateEntry => (Drive)stateEntry.Entity);
                // Despite its name, this lookup holds PlaylistFile entries in all three states;
                // only its Deleted group is used further down.
                var deletedPlaylistFiles = newAndModifiedEntities.TryGetValues(typeof(PlaylistFile)).ToLookup(stateEntry => stateEntry.State, stateEntry => (PlaylistFile)stateEntry.Entity);


                //Tags
                var modifiedTags = newAndModifiedEntities.TryGetValues(typeof(Tag)).ToLookup(stateEntry => stateEntry.State, stateEntry => (Tag)stateEntry.Entity);

                //Faces
                var modifiedPersons = newAndModifiedEntities.TryGetValues(typeof(Person)).ToLookup(stateEntry => stateEntry.State, stateEntry => stateEntry.GetEntityWithModifications<Person>());
                // Face and Person entries are wrapped by GetEntityWithModifications. Added and
                // deleted ones are unwrapped to the bare entity below, while modified ones keep
                // the wrapper, which is what their reports receive.
                var modifiedFaces = newAndModifiedEntities.TryGetValues(typeof(Face)).ToLookup(stateEntry => stateEntry.State, stateEntry => stateEntry.GetEntityWithModifications<Face>());

                //New entities
                var newFiles = new HashSet<File>(newAndModifiedFiles.TryGetValues(EntityState.Added));
                // HashSets let the retry handlers drop a given entity in one call, and each entity
                // appears at most once per set.
                var newFolders = new HashSet<Folder>(newAndModifiedFolders.TryGetValues(EntityState.Added));
                var newTags = new HashSet<Tag>(modifiedTags.TryGetValues(EntityState.Added));
                var newFaces = new HashSet<Face>(modifiedFaces.TryGetValues(EntityState.Added).Select(face => face.Entity));
                var newPersons = new HashSet<Person>(modifiedPersons.TryGetValues(EntityState.Added).Select(person => person.Entity));

                //Modified entities
                var modifiedFiles = new HashSet<File>(newAndModifiedFiles.TryGetValues(EntityState.Modified));
                // Drives are collected only in the Modified state, so added or deleted drives are
                // not reported.
                var modifiedFolders = new HashSet<Folder>(newAndModifiedFolders.TryGetValues(EntityState.Modified));
                var modifiedDrives = new HashSet<Drive>(newAndModifiedDrives.TryGetValues(EntityState.Modified));
                // Holds the wrappers, not the faces themselves, so the conflict handlers must find
                // the wrapper whose Entity matches before they can remove it.
                var modifiedFacesContainer = new HashSet<EntityWithModifications<Face>>(modifiedFaces.TryGetValues(EntityState.Modified));

                var modifiedPersonsContainer = new HashSet<EntityWithModifications<Person>>(modifiedPersons.TryGetValues(EntityState.Modified));


                //Deleted entities
                var deletedFiles = new HashSet<File>(newAndModifiedFiles.TryGetValues(EntityState.Deleted));
                var deletedPlaylistFilesCollection = new HashSet<PlaylistFile>(deletedPlaylistFiles.TryGetValues(EntityState.Deleted));
                var deletedFolders = new HashSet<Folder>(newAndModifiedFolders.TryGetValues(EntityState.Deleted));
                // Only added and deleted tags are tracked; modified tags are neither collected nor
                // reported.
                var deletedTags = new HashSet<Tag>(modifiedTags.TryGetValues(EntityState.Deleted));
                var deletedFaces = new HashSet<Face>(modifiedFaces.TryGetValues(EntityState.Deleted).Select(face => face.Entity));

                var deletedPersons = new HashSet<Person>(modifiedPersons.TryGetValues(EntityState.Deleted).Select(person => person.Entity));


                // ReSharper disable PossiblyImpureMethodCallOnReadonlyVariable


                var timeOut = DateTime.Now;
                // Despite its name, this flag is true while the loop is waiting out an SQLITE_BUSY
                // error. While set, it stops retriesAfterDeadlock from counting down and keeps the
                // loop running until the save succeeds, the deadline passes, or another handled
                // exception clears it.
                var databaseFullHasBeenReported = false;

                // Normal attempts are capped at the number of pending entries, because each
                // handled conflict removes one entry. Example: 4 pending entries allow 4 attempts.
                // If all 4 end in handled exceptions, the loop ends without throwing and the
                // reporting below still runs on whatever is left in the sets.
                var retriesAfterDeadlock = entryStates.Count();

                while (databaseFullHasBeenReported || retriesAfterDeadlock > 0)
                {
                    //Deadlock only fails after3m. Then normal retry must occur!
                    if (!databaseFullHasBeenReported)
                    {
                        // Attempts made while waiting on a busy database do not use up the retry
                        // budget.
                        retriesAfterDeadlock--;
                    }

                    try
                    {
                        // Calls the ObjectContext implementation directly, because this class's
                        // own SaveChanges overloads throw; success leaves the loop at once.
                        base.SaveChanges();
                        break;
                    }
                    catch (OptimisticConcurrencyException objectEx)
                    {
                        // Any handled conflict ends busy mode, so a later busy error starts a
                        // fresh three-minute window.
                        databaseFullHasBeenReported = false;
                        // With no entry to blame, the conflict cannot be narrowed to one entity
                        // and is rethrown.
                        if (objectEx.StateEntries.Count == 0)
                        {
                            Trace.TraceError("Optimistic concurrency issue cannot be resolved.");
                            throw;
                        }
                        // Only the first reported entry is handled per attempt. The casts and the
                        // state are read before RemoveFromContext, so the switch works from values
                        // taken while the entry was still attached.
                        var faulty = objectEx.StateEntries[0];
                        var faultyFile = faulty.Entity as File;
                        var faultyFolder = faulty.Entity as Folder;
                        var faultyDrive = faulty.Entity as Drive;
                        var personEntity = faulty.Entity as Person;
                        var faceEntity = faulty.Entity as Face;
                        var faultyTag = faulty.Entity as Tag;

                        var faultyState = faulty.State;

                        // After this call the entity is also dropped from the snapshot sets below,
                        // so it is not reported as a change.
                        EntityBase.RemoveFromContext(faulty);

                        switch (faultyState)
                        {
                            // A conflicting new entity is removed from its new-set; drives have no
                            // added set, so a Drive in this state matches no branch.
                            case EntityState.Added:
                                if (faultyFile != null) newFiles.Remove(faultyFile);
                                if (faultyFolder != null) newFolders.Remove(faultyFolder);

                                if (faceEntity != null) newFaces.Remove(faceEntity);
                                if (personEntity != null) newPersons.Remove(personEntity);

                                if (faultyTag != null) newTags.Remove(faultyTag);
                                break;
                            case EntityState.Modified:
                                if (faultyFile != null) modifiedFiles.Remove(faultyFile);
                                if (faultyFolder != null) modifiedFolders.Remove(faultyFolder);
                                if (faultyDrive != null) modifiedDrives.Remove(faultyDrive);

                                // First assumes a wrapper for this face exists in the set, and
                                // wrappers are matched by reference to the entity.
                                if (faceEntity != null) modifiedFacesContainer.Remove(modifiedFacesContainer.Where(face => face.Entity == faceEntity).First());
                                if (personEntity != null) modifiedPersonsContainer.Remove(modifiedPersonsContainer.Where(person => person.Entity == personEntity).First());
                                break;
                            // Deleted entities stay in their sets and are still reported.
                            default:
                                break;
                        }

                    }
                    catch (UpdateException objectEx)
                    {
                        // Ends busy mode for the same reason as in the concurrency handler above.
                        databaseFullHasBeenReported = false;

                        if (objectEx.StateEntries.Count == 0)
                        {
                            throw;
                        }

                        var faulty = objectEx.StateEntries[0];

                        // Only failed inserts are recovered here; a failed update or delete is
                        // rethrown.
                        if (faulty.State != EntityState.Added)
                        {
                            throw;
                        }


                        var faultyFile = default(File);
                        var faultyFolder = default(Folder);
                        var faultyDrive = default(Drive);
                        var personEntity = default(Person);
                        var faceEntity = default(Face);
                        var faultyTag = default(Tag);


                        // Reading Entity is guarded because the entry may already be gone. If
                        // InvalidOperationException is thrown, all the locals stay null, so
                        // nothing is removed from the sets and nothing is logged for a file.
                        try
                        {
                            faultyFile = faulty.Entity as File;
                            faultyFolder = faulty.Entity as Folder;
                            faultyDrive = faulty.Entity as Drive;
                            personEntity = faulty.Entity as Person;
                            faceEntity = faulty.Entity as Face;
                            faultyTag = faulty.Entity as Tag;
                        }
                        catch (InvalidOperationException)
                        {
                            //faulty entity most likely already deleted, do not touch!
                        }


                        // Because of the Added check above, the state read here is Added.
                        var faultyState = faulty.State;

                        // The failed insert is passed to RemoveFromContext before the next
                        // attempt, as in the concurrency handler.
                        EntityBase.RemoveFromContext(faulty);


                        switch (faultyState)
                        {
                            case EntityState.Added:
                                if (faultyFile != null)
                                {
                                    newFiles.Remove(faultyFile);
                                }
                                if (faultyFolder != null)
                                {
                                    newFolders.Remove(faultyFolder);
                                }

                                if (faceEntity != null) newFaces.Remove(faceEntity);
                                if (personEntity != null) newPersons.Remove(personEntity);

                                if (faultyTag != null) newTags.Remove(faultyTag);

                                break;
                            case EntityState.Modified:
                                if (faultyFile != null) modifiedFiles.Remove(faultyFile);
                                if (faultyFolder != null) modifiedFolders.Remove(faultyFolder);
                                if (faultyDrive != null) modifiedDrives.Remove(faultyDrive);

                                if (faceEntity != null) modifiedFacesContainer.Remove(modifiedFacesContainer.Where(face => face.Entity == faceEntity).First());
                                if (personEntity != null) modifiedPersonsContainer.Remove(modifiedPersonsContainer.Where(person => person.Entity == personEntity).First());
                                break;
                            default:
                                break;
                        }

                        // Logging reads the file's Folder and Drive navigation chain. A
                        // NullReferenceException from that chain is caught and logged, so it
                        // cannot escape the retry loop.
                        try
                        {
                            if (faultyFile != null)
                            {
                                Trace.TraceInformation("Database update failed: {0}", objectEx.Message);
                                Trace.TraceInformation("Exception callstack: {0}", objectEx.ToString());
                                // The placeholders {1} to {4} are joined with no separator, so the
                                // drive name, folder name, file name and extension appear run
                                // together after the state.
                                Trace.TraceInformation("Exception operation: File {0} {1}{2}{3}{4}", faultyState, faultyFile.Folder.Drive.DriveName, faultyFile.Folder.FolderName, faultyFile.FileName, faultyFile.Extension);
                            }
                        }
                        catch (NullReferenceException nullRefEx)
                        {
                            Trace.TraceInformation("Exception logging failed: {0}", nullRefEx.Message);
                        }

                    }
                    catch (SQLiteException sqliteEx)
                    {
                        // Only SQLITE_BUSY is retried; every other SQLite error leaves the loop
                        // through the else branch.
                        if (sqliteEx.ResultCode == SQLiteErrorCode.Busy) //SQLITE_BUSY ("database is locked") 
                        {
                            if (!databaseFullHasBeenReported)
                            {
                                // The first busy error opens a three-minute window and retries at
                                // once, without sleeping.
                                timeOut = DateTime.Now.AddMinutes(3);
                                databaseFullHasBeenReported = true;
                            }
                            else if (timeOut > DateTime.Now)
                            {
                                // Later busy errors inside the window wait 100 ms before the next
                                // attempt; the flag keeps the loop condition true.
                                Thread.Sleep(100); //<- sleep inside task is ok!
                            }
                            else
                            {
                                // Once the window has passed, the busy error propagates to the
                                // caller.
                                throw;
                            }
                        }
                        else
                        {
                            // Every non-busy SQLite error is passed to DiskFullHandler and then
                            // rethrown, whatever the handler does.
                            DiskFullHandler.HandleIfDiskFullException(sqliteEx);
                            throw;
                        }

                    }
                }

                // Stamped once after the loop ends, and the same value is passed to the file
                // report, so listeners see a single time for the whole batch.
                MediaLibrary.LastUpdate = DateTime.Now;

                //Report all detected changed to the framework
                ReportChanges(newFiles, modifiedFiles, deletedFiles, MediaLibrary.LastUpdate);
                // Arguments are in the order modified, added, deleted, which matches the folder
                // overload's parameter order rather than the file overload's.
                ReportChanges(modifiedFolders, newFolders, deletedFolders, modifiedDrives);
                // Only deleted playlist files are reported; added or modified ones are not passed
                // on.
                ReportChanges(deletedPlaylistFilesCollection);
                ReportChanges(newTags, deletedTags);
                ReportChanges(newFaces, modifiedFacesContainer, deletedFaces);
                ReportChanges(newPersons, modifiedPersonsContainer, deletedPersons);



                // Broadcast after all reports have been sent, and skipped when the library has no
                // IPC channel.
                ISimpleIpc ipc = this.MediaLibrary.SimpleIpc;
                if (ipc != null)
                {
                    ipc.Broadcast(SimpleIpcMessage.Commit);
                }
            }
            finally
            {
                // Runs on every exit path, including exceptions rethrown from the loop.
                Interlocked.Decrement(ref saveChangesAccessCounter);
            }
        }

        /// <summary>
        /// Each ReportChanges overload calls into MediaLibrary only when at least one of its
        /// collections is non-empty.
        /// </summary>
        private void ReportChanges(ICollection<Person> addedPersons, ICollection<EntityWithModifications<Person>> modifiedPersons, ICollection<Person> deletedPersons)
        {
            if (addedPersons.Count > 0 || modifiedPersons.Count > 0 || deletedPersons.Count > 0)
            {
                MediaLibrary.ReportPersonChanged(addedPersons, modifiedPersons, deletedPersons);
            }
        }

        /// <summary>
        /// Same skip rule as the person overload; modified faces arrive as wrappers from
        /// GetEntityWithModifications.
        /// </summary>
        private void ReportChanges(ICollection<Face> addedFaces, ICollection<EntityWithModifications<Face>> modifiedFaces, ICollection<Face> deletedFaces)
        {
            if (addedFaces.Count > 0 || modifiedFaces.Count > 0 || deletedFaces.Count > 0)
            {
                MediaLibrary.ReportFaceChanged(addedFaces, modifiedFaces, deletedFaces);
            }
        }

        /// <summary>
        /// Tag reports carry only additions and deletions.
        /// </summary>
        private void ReportChanges(ICollection<Tag> addedTags, ICollection<Tag> deletedTags)
        {
            if (addedTags.Count > 0 || deletedTags.Count > 0)
            {
                MediaLibrary.ReportTagsChanged(addedTags, deletedTags);
            }
        }

        /// <summary>
        /// Skips the call when no playlist file was deleted.
        /// </summary>
        private void ReportChanges(ICollection<PlaylistFile> deletedPlaylistFiles)
        {
            if (deletedPlaylistFiles.Count > 0)
            {
                MediaLibrary.ReportPlaylistFilesChanged(deletedPlaylistFiles);
            }
        }
        /// <summary>
        /// Folder and drive reports are independent, so drive changes are reported even when no
        /// folder changed.
        /// </summary>
        private void ReportChanges(ICollection<Folder> modifiedFolders, ICollection<Folder> addedFolders, ICollection<Folder> deletedFolder, ICollection<Drive> modifiedDrives)
        {
            if (modifiedFolders.Count > 0 || addedFolders.Count > 0 || deletedFolder.Count > 0)
            {
                MediaLibrary.ReportFolderChanges(modifiedFolders, addedFolders, deletedFolder);
            }
            if (modifiedDrives.Count > 0)
            {
                MediaLibrary.ReportDriveChanges(modifiedDrives);
            }

        }

        /// <summary>
        /// timeStamp is the LastUpdate value set just before, so the file report and the library
        /// carry the same time.
        /// </summary>
        private void ReportChanges(ICollection<File> newFiles, ICollection<File> modifiedFiles, ICollection<File> deletedFiles, DateTime timeStamp)
        {
            if (newFiles.Count > 0 || modifiedFiles.Count > 0 || deletedFiles.Count > 0)
            {
                MediaLibrary.ReportFilesChanged(newFiles, modifiedFiles, deletedFiles, timeStamp);
            }
        }

        /// <summary>
        /// Hides, rather than overrides, the base SaveChanges, so code holding an Entities
        /// reference fails at once and must use Save. A caller holding the context as ObjectContext
        /// still reaches the base method.
        /// </summary>
        public int SaveChanges()
        {
            throw new NotImplementedException("You must call Save(), not SaveChanges()!");
        }

        /// <summary>
        /// Same rule as the parameterless overload, applied to the overload that takes
        /// acceptChangesDuringSave.
        /// </summary>
        public int SaveChanges(bool acceptChangesDuringSave)
        {
            throw new NotImplementedException("You must call Save(), not SaveChanges()!");
        }

        /// <summary>
        /// Delegates to MediaLibrary, so it must be set before this is called.
        /// </summary>
        public bool CheckAccess()
        {
            return MediaLibrary.CheckAccess();
        }

        /// <summary>
        /// Conditional("DEBUG") makes the compiler drop calls to this method, argument evaluation
        /// included, from builds without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        public void VerifyAccess()
        {
            MediaLibrary.VerifyAccess();
        }

        /// <summary>
        /// Called by each constructor; it attaches an empty handler to SavingChanges.
        /// </summary>
        private void OnContextCreated()
        {
            SavingChanges += (sender, e) => { };
        }

        /// <summary>
        /// "name=Entities" resolves the connection string named Entities from application
        /// configuration. "Entities" is the default container name, which the short entity set
        /// names below are resolved against.
        /// </summary>
        public Entities()
            : base("name=Entities", "Entities")
        {
            OnContextCreated();
        }

        /// <summary>
        /// Uses the given connection string in place of the configured one; the container name
        /// stays the same.
        /// </summary>
        public Entities(string connectionString)
            : base(connectionString, "Entities")
        {
            OnContextCreated();
        }

        /// <summary>
        /// Uses an existing EntityConnection in place of a connection string.
        /// </summary>
        public Entities(EntityConnection connection)
            : base(connection, "Entities")
        {
            OnContextCreated();
        }

        /// <summary>
        /// Created on the first read with its entity set name and cached in the field, so later
        /// reads return the same ObjectSet; every set property below follows the same pattern.
        /// </summary>
        public ObjectSet<Drive> Drive
        {
            get
            {
                if (_Drive == null)
                {
                    _Drive = CreateObjectSet<Drive>("Drive");
                }
                return _Drive;
            }
        }

        public ObjectSet<File> File
        {
            get
            {
                if (_File == null)
                {
                    _File = CreateObjectSet<File>("File");
                }
                return _File;
            }
        }

        public ObjectSet<Folder> Folder
        {
            get
            {
                if (_Folder == null)
                {
                    _Folder = CreateObjectSet<Folder>("Folder");
                }
                return _Folder;
            }
        }

        public ObjectSet<Playlist> Playlist
        {
            get
            {
                if (_Playlist == null)
                {
                    _Playlist = CreateObjectSet<Playlist>("Playlist");
                }
                return _Playlist;
            }
        }

        public ObjectSet<PlaylistFile> PlaylistFile
        {
            get
            {
                if (_PlaylistFile == null)
                {
                    _PlaylistFile = CreateObjectSet<PlaylistFile>("PlaylistFile");
                }
                return _PlaylistFile;
            }
        }

        public ObjectSet<Slideshow> Slideshow
        {
            get
            {
                if (_Slideshow == null)
                {
                    _Slideshow = CreateObjectSet<Slideshow>("Slideshow");
                }
                return _Slideshow;
            }
        }

        public ObjectSet<SlideshowFile> SlideshowFile
        {
            get
            {
                if (_SlideshowFile == null)
                {
                    _SlideshowFile = CreateObjectSet<SlideshowFile>("SlideshowFile");
                }
                return _SlideshowFile;
            }
        }

        /// <summary>
        /// Internal, so this set can only be queried from within this assembly.
        /// </summary>
        internal ObjectSet<FileGroupedByMediaKindView> FileGroupedByMediaKindView
        {
            get
            {
                if (_FileGroupedByMediaKindView == null)
                {
                    _FileGroupedByMediaKindView = CreateObjectSet<FileGroupedByMediaKindView>("FileGroupedByMediaKindView");
                }
                return _FileGroupedByMediaKindView;
            }
        }

        /// <summary>
        /// Internal like the view set above; the matching AddTo method is internal as well.
        /// </summary>
        internal ObjectSet<FolderConfiguration> FolderConfiguration
        {
            get
            {
                if (_FolderConfiguration == null)
                {
                    _FolderConfiguration = CreateObjectSet<FolderConfiguration>("FolderConfiguration");
                }
                return _FolderConfiguration;
            }
        }

        public ObjectSet<Configuration> Configuration
        {
            get
            {
                if (_Configuration == null)
                {
                    _Configuration = CreateObjectSet<Configuration>("Configuration");
                }
                return _Configuration;
            }
        }

        /// <summary>
        /// The set property is internal, while AddToProperty further down is public.
        /// </summary>
        internal ObjectSet<Property> Property
        {
            get
            {
                if (_Property == null)
                {
                    _Property = CreateObjectSet<Property>("Property");
                }
                return _Property;
            }
        }

        public ObjectSet<Face> Face
        {
            get
            {
                if (_Face == null)
                {
                    _Face = CreateObjectSet<Face>("Face");
                }
                return _Face;
            }
        }

        public ObjectSet<Person> Person
        {
            get
            {
                if (_Person == null)
                {
                    _Person = CreateObjectSet<Person>("Person");
                }
                return _Person;
            }
        }

        public ObjectSet<FaceGroup> FaceGroup
        {
            get
            {
                if (_FaceGroup == null)
                {
                    _FaceGroup = CreateObjectSet<FaceGroup>("FaceGroup");
                }
                return _FaceGroup;
            }
        }

        public ObjectSet<FaceGroupPerson> FaceGroupPerson
        {
            get
            {
                if (_FaceGroupPerson == null)
                {
                    _FaceGroupPerson = CreateObjectSet<FaceGroupPerson>("FaceGroupPerson");
                }
                return _FaceGroupPerson;
            }
        }

        public ObjectSet<Tag> Tag
        {
            get
            {
                if (_Tag == null)
                {
                    _Tag = CreateObjectSet<Tag>("Tag");
                }
                return _Tag;
            }
        }

        public ObjectSet<FileTag> FileTag
        {
            get
            {
                if (_FileTag == null)
                {
                    _FileTag = CreateObjectSet<FileTag>("FileTag");
                }
                return _FileTag;
            }
        }

        public ObjectSet<FileTag2> FileTag2
        {
            get
            {
                if (_FileTag2 == null)
                {
                    _FileTag2 = CreateObjectSet<FileTag2>("FileTag2");
                }
                return _FileTag2;
            }
        }

        public ObjectSet<SmartAlbum> SmartAlbum
        {
            get
            {
                if (_SmartAlbum == null)
                {
                    _SmartAlbum = CreateObjectSet<SmartAlbum>("SmartAlbum");
                }
                return _SmartAlbum;
            }
        }

        public ObjectSet<SmartAlbumTag> SmartAlbumTag
        {
            get
            {
                if (_SmartAlbumTag == null)
                {
                    _SmartAlbumTag = CreateObjectSet<SmartAlbumTag>("SmartAlbumTag");
                }
                return _SmartAlbumTag;
            }
        }

        /// <summary>
        /// Each AddTo method adds the object to the named entity set in the Added state. The next
        /// Save stores it, and reports it as new if it is a File, Folder, Tag, Face or Person.
        /// </summary>
        public void AddToDrive(Drive drive)
        {
            AddObject("Drive", drive);
        }

        public void AddToFile(File file)
        {
            AddObject("File", file);
        }

        public void AddToFolder(Folder folder)
        {
            AddObject("Folder", folder);
        }

        public void AddToPlaylist(Playlist playlist)
        {
            AddObject("Playlist", playlist);
        }

        public void AddToPlaylistFile(PlaylistFile playlistFile)
        {
            AddObject("PlaylistFile", playlistFile);
        }

        public void AddToSlideshow(Slideshow slideshow)
        {
            AddObject("Slideshow", slideshow);
        }

        public void AddToSlideshowFile(SlideshowFile slideshowFile)
        {
            AddObject("SlideshowFile", slideshowFile);
        }

        /// <summary>
        /// Internal like its set, so entries for the view can only be added from within this
        /// assembly.
        /// </summary>
        internal void AddToFileGroupedByMediaKindView(FileGroupedByMediaKindView fileGroupedByMediaKindView)
        {
            AddObject("FileGroupedByMediaKindView", fileGroupedByMediaKindView);
        }

        internal void AddToFolderConfiguration(FolderConfiguration folderConfiguration)
        {
            AddObject("FolderConfiguration", folderConfiguration);
        }

        public void AddToConfiguration(Configuration configuration)
        {
            AddObject("Configuration", configuration);
        }

        /// <summary>
        /// Public, unlike the internal Property set it adds to.
        /// </summary>
        public void AddToProperty(Property property)
        {
            AddObject("Property", property);
        }

        public void AddToFace(Face face)
        {
            AddObject("Face", face);
        }

        public void AddToPerson(Person person)
        {
            AddObject("Person", person);
        }

        public void AddToFaceGroup(FaceGroup faceGroup)
        {
            AddObject("FaceGroup", faceGroup);
        }

        public void AddToFaceGroupPerson(FaceGroupPerson faceGroupPerson)
        {
            AddObject("FaceGroupPerson", faceGroupPerson);
        }

        public void AddToTag(Tag tag)
        {
            AddObject("Tag", tag);
        }

        public void AddToFileTag(FileTag fileTag)
        {
            AddObject("FileTag", fileTag);
        }

        public void AddToFileTag2(FileTag2 fileTag2)
        {
            AddObject("FileTag2", fileTag2);
        }

        public void AddToSmartAlbum(SmartAlbum smartAlbum)
        {
            AddObject("SmartAlbum", smartAlbum);
        }

        /// <summary>
        /// The last AddTo helper; like the others, it passes the same set name used by its
        /// ObjectSet property.
        /// </summary>
        public void AddToSmartAlbumTag(SmartAlbumTag smartAlbumTag)
        {
            AddObject("SmartAlbumTag", smartAlbumTag);
        }
    }
}
