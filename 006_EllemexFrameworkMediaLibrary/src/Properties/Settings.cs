/*
 * Exposes the application-scoped LibraryFolder setting through one shared, synchronized settings
 * instance reached via Default. The declared default is an empty string.
 */
namespace Ellemex.Framework.MediaLibrary.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string LibraryFolder {
            get {
                // Application scope gives this setting no setter, so its value comes from
                // configuration or the empty default.
                return ((string)(this["LibraryFolder"]));
            }
        }
    }
}
