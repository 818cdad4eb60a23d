/*
 * Updates a service installed in the current working directory from a downloaded zip archive. The
 * steps are: recreate an update folder, download the archive named in AppConfig, extract it, and
 * compare the versions of the service executable inside it with the installed one. If they differ,
 * it stops the service, waits, copies the new files over the installed ones and starts the service
 * again. Each stage runs only while the static error flag is still false. The update folder is
 * removed at the end either way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;

namespace ServicesUpdater
{
    class Program
    {
        /// <summary>
        /// Shared failure flag, set by Main's catch blocks and by MyService.KillProcess. Once it is
        /// true, the remaining stages are skipped.
        /// </summary>
        public static bool error = false;
        static void Main(string[] args)
        {

            // Must run first, because every path below uses AppConfig.ServiceName and the download
            // uses AppConfig.ReleaseUrl.
            AppConfig.Read();


            try
            {
                Logger.Info("Запущена проверка обновлений");
                Console.WriteLine("Запущена проверка обновлений");
                // A leftover folder from an earlier run is deleted recursively. Extraction
                // therefore starts empty, which matters because ExtractToDirectory throws when a
                // file it would write already exists.
                if (Directory.Exists(Directory.GetCurrentDirectory() + "\\update"))
                {
                    Logger.Info("Удаляю старую временную папку");
                    Console.WriteLine("Удаляю старую временную папку");
                    Directory.Delete(Directory.GetCurrentDirectory() + "\\update", true);
                }
                Logger.Info("Создаю временную папку");
                Console.WriteLine("Создаю временную папку");
                Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\update");
            }
            catch(Exception ex)
            {
                Logger.Error("Ошибка при удалении/ создании временной папки\n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                Console.WriteLine("Ошибка при удалении/ создании временной папки\n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                error = true;
            }
          
            
            if (!error)
            {

                try 
                { 
                Logger.Info("Скачиваю архив с репозитория");
                Console.WriteLine("Скачиваю архив с репозитория");
                     using (WebClient webClient = new WebClient())
                     {
                        // The archive is saved as the service name plus .zip. A malformed
                        // ReleaseUrl makes new Uri throw, and that is caught below just like a
                        // network failure.
                        webClient.DownloadFile(new Uri(AppConfig.ReleaseUrl), Directory.GetCurrentDirectory() + "\\update\\" + AppConfig.ServiceName + ".zip");
                     }
             }
                catch(Exception ex)
                {
                    Logger.Error("Ошибка при скачивании архива \n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                    Console.WriteLine("Ошибка при скачивании архива \n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                    error = true;
                }
            }
            if (!error)
            {
                try
                {
                    Logger.Info("Распаковываю архив");
                    Console.WriteLine("Распаковываю архив");
                    // The archive is extracted into the update folder itself, so its top-level
                    // folder becomes a subfolder there. The next stage expects that subfolder to
                    // be named after the service with a -main suffix.
                    ZipFile.ExtractToDirectory(Directory.GetCurrentDirectory() + "\\update\\" + AppConfig.ServiceName + ".zip", Directory.GetCurrentDirectory() + "\\update\\");

                }
                catch(Exception ex)
                {
                    Console.WriteLine("Ошибка при распаковывании архива\n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                    Logger.Error("Ошибка при распаковывании архива\n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                    error = true;
                }
            }
            if (!error)
            {
                try
                {
                    Logger.Info("Проверка текущей версии ПО со скаченной в архиве ");
                    Console.WriteLine("Проверка текущей версии ПО со скаченной в архиве ");
                    // For a service named X, the new build is read from update\X-main\X.exe and
                    // the current one from X.exe in the working directory. A missing file throws,
                    // and the catch below handles it.
                    var newBuildVersionInfo = FileVersionInfo.GetVersionInfo(Directory.GetCurrentDirectory() + "\\update\\" + AppConfig.ServiceName +"-main\\"+ AppConfig.ServiceName + ".exe");
                    var curBuildVersionInfo = FileVersionInfo.GetVersionInfo(Directory.GetCurrentDirectory() + "\\"+ AppConfig.ServiceName + ".exe");



                    Logger.Info("Продукт: Текущая версия сборки - " + curBuildVersionInfo.ProductVersion + " / Версия сборки из архива - " + newBuildVersionInfo.ProductVersion);
                    Logger.Info("Файл: Текущая версия сборки - " + curBuildVersionInfo.FileVersion + " / Версия сборки из архива - " + newBuildVersionInfo.FileVersion);
                    Console.WriteLine("Продукт: Текущая версия сборки - " + curBuildVersionInfo.ProductVersion + " / Версия сборки из архива - " + newBuildVersionInfo.ProductVersion);
                    Console.WriteLine("Файл: Текущая версия сборки - " + curBuildVersionInfo.FileVersion + " / Версия сборки из архива - " + newBuildVersionInfo.FileVersion);

                    if (curBuildVersionInfo.FileVersion != newBuildVersionInfo.FileVersion 
                        || curBuildVersionInfo.ProductVersion != newBuildVersionInfo.ProductVersion)
                    {

                        MyService.Stop(AppConfig.ServiceName);
                        // Stop only requests the stop, so this fixed ten-second pause gives the
                        // service time to release its files before they are overwritten.
                        Thread.Sleep(10000);
                        if (!error)
                        {
                            // GetFiles is not recursive, so only files directly inside the
                            // extracted folder are copied.
                            string[] sourcefiles = Directory.GetFiles(Directory.GetCurrentDirectory() + "\\update\\" + AppConfig.ServiceName + "-main\\");

                            foreach (string sourcefile in sourcefiles)
                            {
                                FileInfo fileInfo = new FileInfo(sourcefile);
                                // Any name containing .config or Updater is skipped. Because this
                                // is a substring match, a file such as app.config.bak is skipped
                                // as well.
                                if (!fileInfo.Name.Contains(".config")
                                    && !fileInfo.Name.Contains("Updater"))
                                {
                                    try
                                    {
                                        // If one file fails to copy, error is set and the loop
                                        // goes on with the rest. The service is then not
                                        // restarted.
                                        fileInfo.CopyTo(Directory.GetCurrentDirectory() + "\\" + fileInfo.Name, true);

                                        Logger.Info("Перезаписываю файл: " + fileInfo.Name);
                                        Console.WriteLine("Перезаписываю файл: " + fileInfo.Name);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error("Ошибка при копировании файлов " + fileInfo.Name + "\n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                                        Console.WriteLine("Ошибка при копировании файлов " + fileInfo.Name + "\n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                                        error = true;
                                    }
                                }
                            }
                            if (!error)
                            {
                                MyService.Start(AppConfig.ServiceName);
                            }

                        }
                    }
                }

                catch (Exception ex)
                {
                    Logger.Error("Ошибка при проверка текущей версии \n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                    Console.WriteLine("Ошибка при проверка текущей версии \n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                }

            }
            try
            {
                // This cleanup runs whatever happened in the earlier stages, and it removes both
                // the downloaded archive and the extracted files.
                Directory.Delete(Directory.GetCurrentDirectory() + "\\update", true);

            }
            catch (Exception ex)
            {
                Logger.Error("Ошибка при удалении временной папки\n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                Console.WriteLine("Ошибка при удалении временной папки\n " + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
            }
            Console.WriteLine("END");
            Logger.Info("END");
            // Keeps the process alive for fifteen seconds after END is printed.
            Thread.Sleep(15000);
        }

    }
}
