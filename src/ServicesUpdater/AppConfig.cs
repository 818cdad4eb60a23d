/*
 * Loads the service name and the release archive address from the executable's appSettings into
 * static fields. A missing key is first written to the config file with a default value. Read must
 * therefore run before anything uses the two fields.
 */
using System;
using System.Configuration;
using System.Linq;

namespace ServicesUpdater
{
    public static class AppConfig
    {
        public static string ServiceName;
        public static string ReleaseUrl;
        /// <summary>
        /// CreateParams saves the file and then refreshes the appSettings section. Because of that,
        /// the two reads below see the defaults it just added rather than null.
        /// </summary>
        public static void Read()
        {

            if (!(ConfigurationManager.AppSettings.AllKeys.Contains("ServiceName")))
            {
                CreateParams("ServiceName", "NameOfService");
            }
            if (!(ConfigurationManager.AppSettings.AllKeys.Contains("ReleaseUrl")))
            {
                CreateParams("ReleaseUrl", "https://codeload.github.com/FenneLix/ProjectName/zip/refs/heads/main");
            }
            ServiceName = System.Configuration.ConfigurationManager.AppSettings["ServiceName"];
            ReleaseUrl = System.Configuration.ConfigurationManager.AppSettings["ReleaseUrl"];

        }
        private static void CreateParams(string paramsName, string paramsValue)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Add(paramsName, paramsValue);
            config.Save(ConfigurationSaveMode.Full);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
