namespace ElreRix.Properties
{
    /// <summary>
    /// The site's application settings, read from the applicationSettings section of Web.config.
    /// </summary>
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

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.2")]
        public string ParamServer
        {
            get
            {
                return ((string)(this["ParamServer"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public string ParamPort
        {
            get
            {
                return ((string)(this["ParamPort"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("admin")]
        public string ParamUsername
        {
            get
            {
                return ((string)(this["ParamUsername"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ParamPassword
        {
            get
            {
                return ((string)(this["ParamPassword"]));
            }
        }
    }
}
