namespace Talvitra.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10.1.76.99")]
        public string TDDBRemoteServer
        {
            get
            {
                return ((string)(this["TDDBRemoteServer"]));
            }
            set
            {
                this["TDDBRemoteServer"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10.1.76.99")]
        public string TDDBLocalServer
        {
            get
            {
                return ((string)(this["TDDBLocalServer"]));
            }
            set
            {
                this["TDDBLocalServer"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataFileServer
        {
            get
            {
                return ((string)(this["DataFileServer"]));
            }
            set
            {
                this["DataFileServer"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ta_data")]
        public string DataFolderName
        {
            get
            {
                return ((string)(this["DataFolderName"]));
            }
            set
            {
                this["DataFolderName"] = value;
            }
        }
    }
}
