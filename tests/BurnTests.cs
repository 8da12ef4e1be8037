/*
 * Each test builds a fresh temp folder with a small source tree, a simulated rewritable CD in a
 * drive folder that both the BURNAPI_DRIVE variable and the test's own OpticalDeviceClass name,
 * and a new model over them. Data, image, audio and copy compilations are then driven through the
 * model: burnt by a BurnProcess to an image file or the drive, erased, ejected, edited as trees or
 * through the list view model. Results are checked by reading the ISO back with DiscUtils or by
 * comparing the model's view of a disc with the drive's own figures. Asynchronous changes are
 * awaited by polling with WaitFor or by the context's ActionFinished event.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using BurnAPILib;
using DiscUtils.Iso9660;
using Ellemex.Framework.Burn.BurnAPIModel;
using Ellemex.Framework.Burn.BurnAPIModel.Actions;
using Ellemex.Framework.Burn.BurnAPIModel.Impl;
using Ellemex.Framework.Burn.ViewModel;
using Xunit;

namespace Ellemex.Tests
{
    public class BurnTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests apart, since xUnit builds a fresh instance, and so a
        /// fresh folder, for every test.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "burn-tests-" + Guid.NewGuid().ToString("N"));
        readonly BurnAPIBurnModel model;
        /// <summary>
        /// The test's direct handle on the drive folder, used to insert discs and read status and
        /// used size; Drive below is the model's view of the same drive.
        /// </summary>
        readonly OpticalDeviceClass drive;

        public BurnTests()
        {
            // The tree holds 11 bytes: "alpha" is 5 and "bravo!" is 6, the size the tree test
            // expects before it detaches anything.
            Directory.CreateDirectory(Path.Combine(folder, "src", "sub"));
            File.WriteAllText(Path.Combine(folder, "src", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "src", "sub", "b.txt"), "bravo!");
            Environment.SetEnvironmentVariable("BURNAPI_DRIVE", Path.Combine(folder, "drive"));
            drive = new OpticalDeviceClass(Path.Combine(folder, "drive"));
            drive.InsertDisc(BurnAPIMediaType.BAPI_MT_CDRW);
            // These 100000 bytes are the used capacity DrivesAreListedWithTheirDisc expects of the
            // inserted CD-RW.
            File.WriteAllBytes(Path.Combine(folder, "drive", "disc.img"), new byte[100000]);
            // The model reports drive changes through the thread's synchronization context, which
            // a WPF program's dispatcher gives it; this thread has none.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // The model is made last, after the drive, its disc and the synchronization context
            // exist.
            model = new BurnAPIBurnModel();
        }

        public void Dispose()
        {
            // The model goes first, then the context is cleared so the next test on this thread
            // starts without one, then the whole temp tree is deleted.
            model.Dispose();
            SynchronizationContext.SetSynchronizationContext(null);
            Directory.Delete(folder, true);
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 200 times at 50 ms, about ten seconds, then asserts once more, so a
            // timeout fails the test instead of hanging it.
            for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        DataCompilation MakeDataCompilation()
        {
            // The src folder is added with its contents under Unique mode; CanBurn(null) turning
            // true is what the helper treats as the tree being filled.
            var compilation = (DataCompilation)model.CompilationFactory.CreateDataCompilation();
            ((VXSBurnAPITree)compilation.Tree).RootNode.AddRecursive(new[] { Path.Combine(folder, "src") }, DirectoryFillMode.DirectoryFillMode_Unique);
            WaitFor(() => compilation.CanBurn(null));
            return compilation;
        }

        /// <summary>
        /// Single throws unless exactly one image recorder is listed, so both properties also check
        /// the device list.
        /// </summary>
        ImageRecorder Recorder { get { return model.OpticalDevicesProvider.Devices.OfType<ImageRecorder>().Single(); } }
        OpticalDevice Drive { get { return model.OpticalDevicesProvider.Devices.Single(d => !d.IsImageRecorder); } }

        // BurnAction cannot be built under Mono (its MultiActionManager needs DependencyPropertyDescriptor),
        // so the burn process reports to an action object that holds only its context.
        static BurnAction ActionFor(BurnContext context)
        {
            // No constructor runs, so every field stays at its default; only burnContext, declared
            // on the base ActionCommon, is filled in.
            var action = (BurnAction)FormatterServices.GetUninitializedObject(typeof(BurnAction));
            typeof(ActionCommon).GetField("burnContext", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(action, context);
            return action;
        }

        static bool RunToEnd(BurnContext context, Action start)
        {
            bool? succeeded = null;
            // The handler is attached before start so that an action finishing at once is still
            // seen; succeeded stays null until then.
            context.ActionFinished += (s, e) => succeeded = e.Succeeded;
            start();
            WaitFor(() => succeeded.HasValue);
            return succeeded.Value;
        }

        [Fact]
        public void DataCompilationTreeIsBuiltFromFilesAndFolders()
        {
            var compilation = MakeDataCompilation();
            var root = (VXSFolderNode)((VXSBurnAPITree)compilation.Tree).RootNode;
            root.SubscribeView();
            var src = (VXSFolderNode)root.SubNodes.Single();
            Assert.Equal("src", src.Name);
            Assert.Equal("/src", src.Path);
            src.SubscribeView();
            Assert.Equal(new[] { "a.txt", "sub" }, src.SubNodes.Select(n => n.Name).OrderBy(n => n));
            int size;
            compilation.GetSize(out size);
            // 11 is the 5 bytes of a.txt plus the 6 of sub/b.txt.
            Assert.Equal(11, size);

            Assert.Equal(VXSLabelError.Success, src.AddNewFolder("empty", DirectoryFillMode.DirectoryFillMode_Unique));
            // The second "empty" under Unique mode is renamed rather than refused, giving "empty
            // (2)".
            Assert.Equal(VXSLabelError.Success, src.AddNewFolder("empty", DirectoryFillMode.DirectoryFillMode_Unique));
            Assert.Contains("empty (2)", src.SubNodes.Select(n => n.Name));
            // Merge mode reports the clash with an existing name as NameCollision instead of
            // renaming.
            Assert.Equal(VXSLabelError.NameCollision, src.AddNewFolder("empty", DirectoryFillMode.DirectoryFillMode_Merge));
            var sub = src.SubNodes.OfType<VXSFolderNode>().Single(n => n.Name == "sub");
            // "A.TXT" collides with "a.txt", so names are compared without regard to case.
            Assert.Equal(VXSLabelError.NameCollision, sub.Rename("A.TXT"));
            Assert.Equal(VXSLabelError.Success, sub.Rename("renamed"));
            Assert.Equal("/src/renamed", sub.Path);
            sub.Detach();
            compilation.GetSize(out size);
            // Detaching sub drops b.txt with it: 11 - 6 = 5.
            Assert.Equal(5, size);
        }

        [Fact]
        public void DataCompilationBurnsToImageFileThroughBurnProcess()
        {
            var compilation = MakeDataCompilation();
            compilation.VolumeLabel = "BACKUP";
            var context = new BurnContext(model) { TargetDevice = Recorder, Compilation = compilation };
            Recorder.DestinationImageFileName = Path.Combine(folder, "out.iso");
            var process = new BurnProcess(context, ActionFor(context));

            Assert.True(RunToEnd(context, () => { compilation.BurnCompilation(Recorder, ref process); process.StartThread(); }));
            Assert.Equal(BurnError.iBurnError_OK, context.LastError.FinalResult);
            Assert.Equal(1.0, context.BurnProgress);
            using (var stream = File.OpenRead(Recorder.DestinationImageFileName))
            {
                // The second argument asks CDReader for Joliet names; file paths in DiscUtils use
                // backslashes.
                var iso = new CDReader(stream, true);
                Assert.Equal("BACKUP", iso.VolumeLabel);
                using (var reader = new StreamReader(iso.OpenFile(@"src\sub\b.txt", FileMode.Open)))
                    Assert.Equal("bravo!", reader.ReadToEnd());
            }
        }

        [Fact]
        public void MountedImageBecomesTheRecordersDisc()
        {
            var builder = new CDBuilder { VolumeIdentifier = "MOUNTED" };
            builder.AddFile("f.bin", new byte[5000]);
            string iso = Path.Combine(folder, "in.iso");
            builder.Build(iso);

            var image = (ImageCompilation)model.CompilationFactory.CreateImageCompilation();
            // Without an image file name the compilation cannot burn.
            Assert.False(image.CanBurn(new BurnContext(model)));
            image.ImageFileName = iso;
            WaitFor(() => Recorder.DiscRecognitionStatus == DiscRecognitionStatus.dsMatching);
            var disc = (Disc)Recorder.CurrentDiscInDrive;
            Assert.Equal(MediaType.MTYP_CDROM, disc.CurrentMediaType);
            Assert.Single(disc.Sessions);
            Assert.Equal(TrackType.ttData, disc.Tracks.Single().Type);
            // The mounted disc's used capacity is the ISO file's length in bytes.
            Assert.Equal(new FileInfo(iso).Length, disc.Capacity.usedCapacity.Bytes);
            Assert.False(disc.Tracks.Single().IsAudioCD);
            Assert.Null(disc.CDTextDiscInformation);
            Assert.True(image.CanBurn(new BurnContext(model)));
            Assert.Equal(new[] { MediaType.MTYP_CDROM }, image.SupportedMediaTypes.ToArray());

            // An image too large for a CD is a DVD image, burnt to a DVD.
            using (var stream = File.OpenWrite(iso))
                stream.SetLength(800000000);
            // The name is assigned again after the file grows to 800,000,000 bytes, and the test
            // waits for the recorder's disc to read as a DVD-ROM.
            image.ImageFileName = iso;
            WaitFor(() => Recorder.CurrentDiscInDrive.CurrentMediaType == MediaType.MediaTypeDVDROM);
            Assert.Equal(new[] { MediaType.MTYP_DVD }, image.SupportedMediaTypes.ToArray());
        }

        [Fact]
        public void DrivesAreListedWithTheirDisc()
        {
            // The constructor left the tray closed with a CD-RW holding disc.img, so status is
            // NONE and 100000 bytes are used.
            Assert.Equal(DriveStatus.NONE, Drive.CurrentDriveStatus);
            Assert.Equal(MediaType.mtCDRW, Drive.CurrentDiscInDrive.CurrentMediaType);
            Assert.True(Drive.CurrentDiscInDrive.IsEraseable);
            Assert.Equal(100000, Drive.CurrentDiscInDrive.Capacity.usedCapacity.Bytes);
            Assert.True(Recorder.IsImageRecorder);
        }

        [Fact]
        public void EraseEmptiesTheRewritableDisc()
        {
            var context = new BurnContext(model) { FullErase = true };
            var erase = new EraseAction(context);
            context.TargetDevice = Recorder;
            // An image recorder cannot be erased; the CD-RW in Drive can.
            Assert.False(erase.CanStart);
            context.TargetDevice = Drive;
            Assert.True(erase.CanStart);
            Assert.True(RunToEnd(context, erase.Start));
            // The drive folder is empty as soon as the action finishes, but the model's view
            // catches up later, hence WaitFor below.
            Assert.Equal(0, drive.GetUsedSize());
            WaitFor(() => Drive.CurrentDiscInDrive.Capacity.usedCapacity.Bytes == 0);
            Assert.Equal(0, Drive.CurrentDiscInDrive.DiscLayout.numSessions);
            Assert.Equal(1.0, context.EraseProgress);
            Assert.False(context.ActionIsRunning);
        }

        [Fact]
        public void EjectOpensTheTrayAndTheDriveShowsIt()
        {
            var context = new BurnContext(model);
            var eject = new EjectAction(context);
            // With no target device, Start throws.
            Assert.Throws<InvalidOperationException>(() => eject.Start());
            context.TargetDevice = Drive;
            bool chosenMediaChanged = false;
            context.PropertyChanged += (s, e) => chosenMediaChanged |= e.PropertyName == "ChosenMedia";
            // The test checks both the drive folder's status and, after a wait, the model's view
            // and its cleared ChosenMedia.
            Assert.True(RunToEnd(context, eject.Start));
            Assert.Equal((int)DriveStatus.TRAY_OPEN, drive.GetDriveStatus());
            WaitFor(() => Drive.CurrentDriveStatus == DriveStatus.TRAY_OPEN && context.ChosenMedia == null);
            Assert.Equal(DiscRecognitionStatus.dsMissing, Drive.DiscRecognitionStatus);
            Assert.True(chosenMediaChanged);

            // Ejecting a drive whose tray is already open still succeeds and leaves it open.
            Assert.True(RunToEnd(context, eject.Start));
            Assert.Equal((int)DriveStatus.TRAY_OPEN, drive.GetDriveStatus());
            drive.InsertDisc(BurnAPIMediaType.BAPI_MT_DVDR);
            // Inserting a DVD-R closes the tray and the model picks it as ChosenMedia again.
            WaitFor(() => Drive.CurrentDriveStatus == DriveStatus.NONE && context.ChosenMedia != null);
            Assert.Equal(MediaType.MediaTypeDVDR, Drive.CurrentDiscInDrive.CurrentMediaType);
        }

        [Fact]
        public void DataCompilationBurnsToTheDriveAndIsDisposedAfterwards()
        {
            var compilation = MakeDataCompilation();
            var context = new BurnContext(model) { TargetDevice = Drive, Compilation = compilation };
            var process = new BurnProcess(context, ActionFor(context));
            Assert.True(RunToEnd(context, () => { compilation.BurnCompilation(Drive, ref process); process.StartThread(); }));
            // Waits until the model reports as used exactly what the drive folder holds.
            WaitFor(() => Drive.CurrentDiscInDrive.Capacity.usedCapacity.Bytes == drive.GetUsedSize());
            var disc = (Disc)Drive.CurrentDiscInDrive;
            Assert.Equal(1, disc.DiscLayout.numSessions);
            Assert.Equal(TrackType.ttData, disc.Sessions.Single().Tracks.Single().Type);
            Assert.Equal(drive.GetUsedSize(), disc.Tracks.Single().OverallLength.Bytes);
            // Process then compilation are disposed after a finished burn; the test only checks
            // that neither throws.
            process.Dispose();
            compilation.Dispose();
        }

        [Fact]
        public void CompilationRulesAndPreconditions()
        {
            var audio = (AudioCompilation)model.CompilationFactory.CreateAudioCompilation();
            Assert.True(audio.CanBurn(new BurnContext(model)));
            // An audio compilation can burn with a context but not with a null one.
            Assert.False(audio.CanBurn(null));
            Assert.Equal(new[] { MediaType.MTYP_CDROM }, audio.SupportedMediaTypes.ToArray());
            Assert.Equal(MediaType.MTYP_DVD, audio.ReturnFamilyOfMediaType(MediaType.MediaTypeDVDRW));
            Assert.Equal(MediaType.MTYP_OPAQUE, audio.ReturnFamilyOfMediaType(MediaType.ROM_Any));
            Assert.Equal(MediaType.MTYP_UNKNOWN, audio.ReturnFamilyOfMediaType(MediaType.None));
            var process = new BurnProcess(new BurnContext(model), null);
            // A null target device is refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => audio.BurnCompilation(null, ref process));

            var copy = (CopyCompilation)model.CompilationFactory.CreateCopyCompilation();
            Assert.False(copy.CanBurn(new BurnContext(model)));
            // The image recorder cannot be a copy's source drive.
            Assert.Throws<InvalidOperationException>(() => copy.SourceDrive = Recorder);
        }

        [Fact]
        public void ListModelEntersFoldersAddsAndDeletes()
        {
            var compilation = MakeDataCompilation();
            var list = new DataCompilationVM(((VXSBurnAPITree)compilation.Tree).RootNode);
            var src = (VXSFolderNode)list.Children.Single();
            list.EnterFolder(src);
            Assert.Equal(new[] { "a.txt", "sub" }, list.Children.Select(n => n.Name).OrderBy(n => n));

            // gone.txt does not exist and only a.txt is added, which is why the count goes from 2
            // to 3; its name clash yields "a (2).txt".
            list.Add.Execute(new[] { Path.Combine(folder, "gone.txt"), Path.Combine(folder, "src", "a.txt") });
            WaitFor(() => list.Children.Count == 3);
            Assert.Contains("a (2).txt", list.Children.Select(n => n.Name));

            // Deleting is disabled while nothing is selected.
            Assert.False(list.DeleteSelection.CanExecute(null));
            list.SelectedItems = list.Children.Where(n => n.Name != "sub").ToList();
            list.DeleteSelection.Execute(null);
            Assert.Equal("sub", list.Children.Single().Name);
            int size;
            compilation.GetSize(out size);
            // Only b.txt's 6 bytes remain once both a.txt copies are deleted.
            Assert.Equal(6, size);
        }
    }
}
