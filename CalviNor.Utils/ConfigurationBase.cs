// The folders come from the application settings (appSettings "ApplicationConfigurationFolder" and
// "ApplicationTempFolder") and default to folders under the user's application data and the temp folder.
using System;
using System.Configuration;
using System.IO;

namespace CalviNor.Utils
{
    public static class ConfigurationBase
    {
        public static string ApplicationConfigurationFolder
        {
            get
            {
                return Folder("ApplicationConfigurationFolder",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalviNor"));
            }
        }

        public static string ApplicationTempFolder
        {
            get { return Folder("ApplicationTempFolder", Path.Combine(Path.GetTempPath(), "CalviNor")); }
        }

        private static string Folder(string setting, string fallback)
        {
            string folder = ConfigurationManager.AppSettings[setting];
            if (string.IsNullOrEmpty(folder)) folder = fallback;
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
