namespace Ellemex.Framework.MediaLibrary
{
    /// <summary>
    /// What the file scanner takes in besides the indexed folders.
    /// </summary>
    public class FileScannerSettings
    {
        public FileScannerSettings(bool skipSmallFiles, bool includeWindowsLibrary)
        {
            SkipSmallFiles = skipSmallFiles;
            IncludeWindowsLibrary = includeWindowsLibrary;
        }

        public bool SkipSmallFiles { get; private set; }
        public bool IncludeWindowsLibrary { get; private set; }
    }
}
