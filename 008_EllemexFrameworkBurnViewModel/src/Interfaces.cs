/*
 * Declares the contracts between the view model and a burn model: the model hands out the device
 * provider, a factory that builds action factories for a BurnContext, and a factory for the four
 * kinds of compilation. Actions and compilations report changes through INotifyPropertyChanged;
 * compilations also carry their burn options, the burn engine handle and layout queries answered
 * through out parameters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Ellemex.Framework.Burn.ViewModel
{
    public interface IBurnModel
    {
        OpticalDevicesProvider OpticalDevicesProvider { get; }
        IActionFactoryFactory ActionFactoryFactory { get; }
        ICompilationFactory CompilationFactory { get; }
    }

    public interface ICompilationFactory
    {
        ICompilation CreateImageCompilation();
        ICompilation CreateAudioCompilation();
        ICompilation CreateCopyCompilation();
        ICompilation CreateDataCompilation();
    }

    public interface IActionFactoryFactory
    {
        /// <summary>
        /// Each call takes the BurnContext that the returned factory's actions are built for.
        /// </summary>
        IActionFactory CreateActionFactory(BurnContext context);
    }

    public interface IActionFactory
    {
        IAction Burn { get; }
        IAction Erase { get; }
        IAction Eject { get; }
    }

    /// <summary>
    /// Observers can follow property changes, such as CanStart or CanAbort turning, through
    /// PropertyChanged; which properties raise it is up to each implementation.
    /// </summary>
    public interface IAction : INotifyPropertyChanged
    {
        ActionType ActionType { get; }
        void Prepare();
        void Start();
        void Done();
        void Abort();
        bool CanStart { get; }
        bool CanAbort { get; }
        ICommand StartCommand { get; }
        ICommand AbortCommand { get; }
    }

    /// <summary>
    /// Disposable, so whoever gets a compilation from ICompilationFactory holds it until Dispose.
    /// </summary>
    public interface ICompilation : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// A set keyed by the MediaType value, so alias names such as MTYP_DVD and MediaTypeDVDROM
        /// are one entry and adding both keeps one.
        /// </summary>
        HashSet<MediaType> SupportedMediaTypes { get; }
        bool CanBurn(BurnContext context);
        bool ShallSimulate { get; set; }
        bool ShallVerify { get; set; }
        bool ShallFinalize { get; set; }
        object BurnEngineCompilationHandle { get; set; }
        void GetDiscLayout(out int numSessions, out int numTracks);
        void GetSize(out int usedCapacity);
        void GetTrackLayout(int trackIndex, out int sessionIndex, out int trackStartAddress, out int readableTrackLength, out int overallTrackLength, out TrackType trackType);
    }

    public interface IDataCompilation : ICompilation
    {
        bool BurnMultiSession { get; }
        VXS Tree { get; }
        string VolumeLabel { get; set; }
    }

    public interface ICopyCompilation : ICompilation
    {
        OpticalDevice SourceDrive { get; set; }
        string CopyOverImageFileName { get; set; }
    }

    public interface IImageCompilation : ICompilation
    {
        string ImageFileName { get; set; }
        CDTextInformation GetCDTextDiscInformation();
        CDTextInformation GetCDTextTrackInformation(int trackIndex);
        void GetMediaType(out MediaType mediaType);
    }
}
