namespace Calmeno.Editor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.PublicSettingsSingleFileGenerator", "10.0.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   The web site's user registration (ServerInteractionModule.RegisterUser).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://server.example/user_control/register_user.php")]
        public string RegisterUserUrl {
            get {
                return ((string)(this["RegisterUserUrl"]));
            }
        }
        
        /// <summary>
        ///   The web site's user status (ServerInteractionModule.GetUserStatus).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://server.example/user_control/user_access.php")]
        public string CheckUserUrl {
            get {
                return ((string)(this["CheckUserUrl"]));
            }
        }
        
        /// <summary>
        ///   The web site's serial registration (ServerInteractionModule.RegisterUserKey).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://server.example/user_control/register_key.php")]
        public string RegisterKeyUrl {
            get {
                return ((string)(this["RegisterKeyUrl"]));
            }
        }
        
        /// <summary>
        ///   The web site's project upload (ServerInteractionModule.SendProjectToSite).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://server.example/addvideo")]
        public string AddProjectUrl {
            get {
                return ((string)(this["AddProjectUrl"]));
            }
        }
        
        /// <summary>
        ///   Whether the web site has a project's video (ServerInteractionModule.GetVideoStatus).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://server.example/addvideo_status")]
        public string VideoStatusUrl {
            get {
                return ((string)(this["VideoStatusUrl"]));
            }
        }
        
        /// <summary>
        ///   The video portal's log-in form (uploading/BrowserWindow).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://videoportal.example/user")]
        public string UrlUserLoginForm {
            get {
                return ((string)(this["UrlUserLoginForm"]));
            }
        }
        
        /// <summary>
        ///   The video portal's add-video form (uploading/BrowserWindow).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://videoportal.example/node/add/video")]
        public string UrlAddVideoForm {
            get {
                return ((string)(this["UrlAddVideoForm"]));
            }
        }
        
        /// <summary>
        ///   The video portal's log-out (uploading/BrowserWindow).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://videoportal.example/logout")]
        public string UrlLogout {
            get {
                return ((string)(this["UrlLogout"]));
            }
        }
        
        /// <summary>
        ///   The editor's update manifest (Updater).
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://files.updates.example/Editor/NewUpdate/Update.xml")]
        public string UpdateAddress {
            get {
                return ((string)(this["UpdateAddress"]));
            }
        }
    }
}
