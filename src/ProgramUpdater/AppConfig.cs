/*
 * Loads the updater's three settings from the executable's appSettings into static fields. Before
 * reading, it writes a default value into the config file for any key that is missing. Read must
 * run before Logger or Program use the fields, because both build paths and the download URL from
 * them.
 */
using System.Configuration;
using System.Linq;

namespace ProgramUpdater
{
    public static class AppConfig
    {
        public static string ProgramName;
        public static string ReleaseUrl;
        public static string LogsPath;

        /// <summary>
        /// Missing keys are added one at a time, and the section is refreshed after each save, so
        /// the reads at the end return the defaults just written.
        /// </summary>
        public static void Read()
        {
            if (!ConfigurationManager.AppSettings.AllKeys.Contains("ProgramName"))
            {
                CreateParams("ProgramName", "NameOfProgram");
            }

            if (!ConfigurationManager.AppSettings.AllKeys.Contains("ReleaseUrl"))
            {
                CreateParams("ReleaseUrl", "https://codeload.github.com/FenneLix/ProjectName/zip/refs/heads/main");
            }

            if (!ConfigurationManager.AppSettings.AllKeys.Contains("LogsPath"))
            {
                CreateParams("LogsPath", @"C:\Program Files (x86)\OS_iikoTool");
            }

            ProgramName = ConfigurationManager.AppSettings["ProgramName"];
            ReleaseUrl = ConfigurationManager.AppSettings["ReleaseUrl"];
            LogsPath = ConfigurationManager.AppSettings["LogsPath"];
        }

        private static void CreateParams(string paramsName, string paramsValue)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            configuration.AppSettings.Settings.Add(paramsName, paramsValue);
            configuration.Save(ConfigurationSaveMode.Full);

            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
