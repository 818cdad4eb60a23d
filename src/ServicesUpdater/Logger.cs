/*
 * Appends timestamped lines to a per-day log file under a Logs folder in the current working
 * directory. Error lines also go to a separate per-day error file. A failure while writing is
 * printed to the console and not thrown, so a logging problem never stops the caller.
 */
using System;
using System.IO;
using System.Text;

namespace ServicesUpdater
{
    public class Logger
    {
        public static void Info(string LogText)
        {
            // The prefix holds only the time of day; the date is carried by the file name that
            // Wright builds.
            string outlogstring = "[INFO]" + DateTime.Now.ToString(" HH:mm:ss - ");

            Wright((outlogstring + LogText), "Info");

        }
        public static void Error(string LogText)
        {
            string outlogstring = "[Error]" + DateTime.Now.ToString(" HH:mm:ss - ");
            Wright((outlogstring + LogText), "Error");

        }
        /// <summary>
        /// The extra error file is written only when param equals "Error". The main daily log is
        /// appended on every call, and each file is opened and closed per line.
        /// </summary>
        private static void Wright(string LogText, string param)
        {
            string filePath = Directory.GetCurrentDirectory() + "\\Logs\\Updater-Log_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log";
            try
            {
                if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\Logs"))
                {
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\Logs");
                }
                if (param == "Error")
                {
                    string errorFilePath = Directory.GetCurrentDirectory() + "\\Logs\\Updater-Erorr-Log_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log";
                    using (StreamWriter sw = new StreamWriter(errorFilePath, true, System.Text.Encoding.Default))
                    {
                        sw.WriteLine(LogText);
                    }
                }
                using (StreamWriter sw = new StreamWriter(filePath, true, System.Text.Encoding.Default))
                {
                    sw.WriteLine(LogText);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Ошибка в логировании \n" + ex.Message + " \n" + ex.StackTrace + " \n" + ex.Source);
            }
        }
    }
}
