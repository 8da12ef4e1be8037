namespace Ellemex.Framework.Wpf
{
    /// <summary>
    /// A program's initializer, called by EllemexApplication at startup and exit.
    /// </summary>
    public interface IEllemexWpfInitializer
    {
        void MergeGlobalDictionaries();
        void OnStartup();
        void OnExit();
    }
}
