/*
 * Appends timestamped lines to daily log files in a Logs folder under AppConfig.LogsPath, creating
 * the folder when it is absent. Info and Error build a line such as "[INFO] 14:05:09 - text" and
 * pass it to Wright. Wright writes every line to the general file and also writes Error lines to a
 * separate error file. A failure to write is only printed to the console, so logging never throws
 * to callers.
 */
using System;
using System.IO;
using System.Text;

namespace ProgramUpdater
{
    public class Logger
    {
        public static void Info(string LogText)
        {
            string LogLevel = "[INFO]";
            string Date = LogLevel + DateTime.Now.ToString(" HH:mm:ss - ");

            Wright(Date + LogText, "Info");
        }

        public static void Error(string LogText)
        {
            string LogLevel = "[Error]";
            string Date = LogLevel + DateTime.Now.ToString(" HH:mm:ss - ");

            Wright(Date + LogText, "Error");
        }

        private static void Wright(string LogText, string param)
        {
            // The file name carries today's date as day-month-year, so each day starts a new file
            // and every append within the day goes to the same one.
            string filePath = AppConfig.LogsPath + "\\Logs\\Updater-Log_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log";

            try
            {
                // Если папки не существует - создаем ее
                if (!Directory.Exists(AppConfig.LogsPath + "\\Logs"))
                {
                    Directory.CreateDirectory(AppConfig.LogsPath + "\\Logs");
                }

                // Пишем данные в файл
                if (param == "Error")
                {
                    string errorFilePath = AppConfig.LogsPath + "\\Logs\\Updater-Erorr-Log_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log";
                    // запись ошибки в отдельный файл
                    using (StreamWriter errorSW = new StreamWriter(errorFilePath, true, Encoding.Default))
                    {
                        errorSW.WriteLine(LogText);
                    }
                }
                // Запись в общий файл
                using (StreamWriter sw = new StreamWriter(filePath, true, Encoding.Default))
                {
                    sw.WriteLine(LogText);
                }

            }
            catch (Exception exc)
            {
                Console.WriteLine("Ошибка в логировании \n" + exc.Message + " \n" + exc.StackTrace + " \n" + exc.Source);
            }
        }
    }
}
