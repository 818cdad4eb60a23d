/*
 * Updates a program in the current directory. It downloads a zip from AppConfig.ReleaseUrl into a
 * temporary update folder, unpacks it, and compares the packaged executable's file and product
 * versions with the installed one. When they differ, it kills running copies, copies the archive's
 * top-level files over the installed ones and restarts the program. The stages run in order and
 * share the static error flag, so once a stage fails every later stage is skipped, but the
 * temporary folder is still removed at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

namespace ProgramUpdater
{
    class Program
    {
        /// <summary>
        /// Set by a failed stage; each later stage checks it before running.
        /// </summary>
        public static bool error = false;

        static void Main(string[] args)
        {
            // Called outside any try block, so a failure while reading or writing the config ends
            // the program before anything is logged. It must come first because Logger builds its
            // paths from LogsPath.
            AppConfig.Read();

            #region Удаление временных папок

            try
            {
                Logger.Info("Запущена проверка обновлений");
                Console.WriteLine("Запущена проверка обновлений");


                // A leftover update folder is deleted with its contents so extraction starts
                // empty, because ExtractToDirectory throws when a target file already exists.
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
            catch (Exception exc)
            {
                Logger.Error("Ошибка при удалении/ создании временной папки\n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                Console.WriteLine("Ошибка при удалении/ создании временной папки\n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                error = true;
            }

            #endregion

            #region Загрузка архива

            if (!error)
            {
                try
                {
                    Logger.Info("Скачиваю архив с репозитория");
                    Console.WriteLine("Скачиваю архив с репозитория");
                    using (WebClient client = new WebClient())
                    {
                        // Saved as ProgramName.zip inside the update folder, which is the exact
                        // path the extraction stage reads next.
                        client.DownloadFile(new Uri(AppConfig.ReleaseUrl), Directory.GetCurrentDirectory() + "\\update\\" + AppConfig.ProgramName + ".zip");
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error("Ошибка при скачивании архива \n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                    Console.WriteLine("Ошибка при скачивании архива \n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                    error = true;
                }
            }

            #endregion

            #region Распаковка архива

            if (!error)
            {
                try
                {
                    Logger.Info("Распаковываю архив");
                    Console.WriteLine("Распаковываю архив");
                    // Extracts next to the zip. The version check below expects the archive's top
                    // folder to be named ProgramName followed by -main.
                    ZipFile.ExtractToDirectory(Directory.GetCurrentDirectory() + "\\update\\" + AppConfig.ProgramName + ".zip", Directory.GetCurrentDirectory()+ "\\update\\");
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Ошибка при распаковывании архива\n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                    Logger.Error("Ошибка при распаковывании архива\n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                    error = true;
                }
            }

            #endregion

            #region Проверка существующей версии ПО

            if (!error)
            {
                try
                {
                    Logger.Info("Проверка текущей версии ПО со скаченной в архиве ");
                    Console.WriteLine("Проверка текущей версии ПО со скаченной в архиве ");

                    // If either executable is missing, GetVersionInfo throws and control jumps to
                    // the catch at the end of this stage, which skips the kill, copy and restart.
                    var myVersionInfoToArchive = FileVersionInfo.GetVersionInfo(Directory.GetCurrentDirectory() + "\\update\\"+ AppConfig.ProgramName + "-main\\" + AppConfig.ProgramName + ".exe");
                    var myVersionInfoToCurrent = FileVersionInfo.GetVersionInfo(Directory.GetCurrentDirectory() + "\\" + AppConfig.ProgramName + ".exe");

                    Logger.Info("Продукт: Текущая версия сборки - " + myVersionInfoToCurrent.ProductVersion + " / Версия сборки из архива - " + myVersionInfoToArchive.ProductVersion);
                    Logger.Info("Файл: Текущая версия сборки - " + myVersionInfoToCurrent.FileVersion + " / Версия сборки из архива - " + myVersionInfoToArchive.FileVersion);

                    Console.WriteLine("Продукт: Текущая версия сборки - " + myVersionInfoToCurrent.ProductVersion + " / Версия сборки из архива - " + myVersionInfoToArchive.ProductVersion);
                    Console.WriteLine("Файл: Текущая версия сборки - " + myVersionInfoToCurrent.FileVersion + " / Версия сборки из архива - " + myVersionInfoToArchive.FileVersion);

                    if (myVersionInfoToCurrent.FileVersion != myVersionInfoToArchive.FileVersion || myVersionInfoToCurrent.ProductVersion != myVersionInfoToArchive.ProductVersion)
                    {
                        #region Закрытие работающей программы
                        // GetProcessesByName takes a name without the .exe extension. Each
                        // matching process is killed and awaited before copying begins.
                        Process [] myProc = Process.GetProcessesByName(AppConfig.ProgramName);

                        foreach (Process proc in myProc)
                        {
                            proc.Kill();
                            proc.WaitForExit();
                            proc.Dispose();
                        }

                        #endregion

                        Thread.Sleep(10000);

                        #region Замена файлов

                        if (!error)
                        {
                            // Lists only the files directly inside the unpacked folder, so
                            // subfolders of the archive are not copied.
                            string [] files = Directory.GetFiles(Directory.GetCurrentDirectory() + "\\update\\" + AppConfig.ProgramName + "-main\\");

                            foreach (string file in files)
                            {

                                FileInfo fileInfo = new FileInfo(file);
                                // Names containing .config or Updater are skipped. For example,
                                // App.exe.config and ProgramUpdater.exe stay as installed, while
                                // App.exe is overwritten.
                                if (!fileInfo.Name.Contains(".config") && !fileInfo.Name.Contains("Updater"))
                                {
                                    try
                                    {
                                        fileInfo.CopyTo(Directory.GetCurrentDirectory() + "\\" + fileInfo.Name, true);
                                        Logger.Info("Перезаписываю файл: " + fileInfo.Name);
                                        Console.WriteLine("Перезаписываю файл: " + fileInfo.Name);
                                    }
                                    catch (Exception exc)
                                    {
                                        Logger.Error("Ошибка при копировании файлов " + fileInfo.Name + "\n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                                        Console.WriteLine("Ошибка при копировании файлов " + fileInfo.Name + "\n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                                        // A failed copy is logged and flagged while the loop
                                        // continues with the remaining files. The flag then blocks
                                        // the restart below.
                                        error = true;
                                    }
                                }
                            }

                            if (!error)
                            {
                                // Starts the installed executable only when every copy succeeded,
                                // whether or not it was running before.
                                Process.Start(Directory.GetCurrentDirectory() + "\\" + AppConfig.ProgramName + ".exe");
                            }
                        }

                        #endregion
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error("Ошибка при проверка текущей версии \n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                    Console.WriteLine("Ошибка при проверка текущей версии \n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                }
            }
            #endregion

            try
            {
                // Runs regardless of earlier failures, so the archive and unpacked files are
                // removed even after a failed stage. If the folder was never created, the delete
                // throws and the error is only logged.
                Directory.Delete(Directory.GetCurrentDirectory() + "\\update", true);
            }
            catch (Exception exc)
            {
                Logger.Error("Ошибка при удалении временной папки\n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
                Console.WriteLine("Ошибка при удалении временной папки\n " + exc.Message + "\n" + exc.Source + "\n" + exc.StackTrace);
            }

            Console.WriteLine("END");
            Logger.Info("END");

            // Keeps the console window open for fifteen seconds so the final messages can be read
            // before the process exits.
            Thread.Sleep(15000);
        }
    }
}
