//------------------------------------------------------------------------------
// User settings of DopplerDFLibrary, in the form the settings designer writes.
//------------------------------------------------------------------------------

namespace DopplerDFLibrary.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SelfTestSettings {
            get {
                return ((string)(this["SelfTestSettings"]));
            }
            set {
                this["SelfTestSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AudioEnabled {
            get {
                return ((bool)(this["AudioEnabled"]));
            }
            set {
                this["AudioEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10001")]
        public int AudioIPPort {
            get {
                return ((int)(this["AudioIPPort"]));
            }
            set {
                this["AudioIPPort"] = value;
            }
        }
    }
}
