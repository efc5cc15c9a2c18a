// Stand-in for COSystemLib's settings: the host's .config (the application domain's configuration file),
// read directly, since under a request Mono's ConfigurationManager answers from web.config instead.
using System;
using System.Configuration;

namespace COSystemLib
{
    internal static class Settings
    {
        static Configuration config;

        static Configuration Config
        {
            get
            {
                if (config == null)
                    config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);
                return config;
            }
        }

        public static string ConnectionString
        {
            get { return Config.ConnectionStrings.ConnectionStrings["COSystemLib"].ConnectionString; }
        }

        public static string AppSetting(string key)
        {
            KeyValueConfigurationElement e = Config.AppSettings.Settings[key];
            return e == null ? null : e.Value;
        }
    }
}
