namespace JalveVo.win.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>控制服务器的地址(主链接)</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ws://127.0.0.1:8090/spider")]
        public string SocketUrl {
            get {
                return ((string)(this["SocketUrl"]));
            }
        }
        
        /// <summary>通知服务 UnityWinNotify 的地址(收 CloseSpider)</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ws://127.0.0.1:8095/")]
        public string NotifyUrl {
            get {
                return ((string)(this["NotifyUrl"]));
            }
        }
    }
}
