/*
 * Stops, kills or starts a Windows service, found by exact name match among the services that
 * ServiceController enumerates. Each step is written to both the log and the console. If no
 * service matches, a method logs its opening message and returns without acting. Stop only
 * requests a stop. StopByKillProcess instead looks up the service's process id through WMI and
 * kills that process. A failed kill sets Program.error, so the update flow in Main sees it.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace ServicesUpdater
{
    public class MyService
    {
        public static void Stop(string ServiceName)
        {
            Logger.Info("Останавливаю службу  - " + ServiceName);
            Console.WriteLine("Останавливаю службу  - " + ServiceName);
            // The loop ends at the first service whose name matches exactly. A status other than
            // Running, such as Paused or StopPending, is logged as not running and left alone.
            foreach (ServiceController control in ServiceController.GetServices())
            {
                if (control.ServiceName == ServiceName)
                {
                    Logger.Info("Статус - " + control.Status.ToString());
                    Console.WriteLine("Статус - " + control.Status.ToString());
                    if (control.Status.ToString() == "Running")
                    {
                        control.Stop();
                        Logger.Info("Служба остановлена");
                        Console.WriteLine("Служба остановлена");
                    }
                    else
                    {
                        Logger.Info("Служба не запущена");
                        Console.WriteLine("Служба не запущена");
                    }
                    break;
                }
            }

        }
        public static void StopByKillProcess(string ServiceName)
        {
            Logger.Info("Останавливаю службу  - " + ServiceName);
            Console.WriteLine("Останавливаю службу  - " + ServiceName);
            foreach (ServiceController control in ServiceController.GetServices())
            {
                if (control.ServiceName == ServiceName)
                {
                    Logger.Info("Статус - " + control.Status.ToString());
                    Console.WriteLine("Статус - " + control.Status.ToString());
                    if (control.Status.ToString() == "Running")
                    {
                        // Backslashes and single quotes are escaped so the name cannot end the
                        // quoted literal in the WMI object path. Get then loads the instance so
                        // ProcessId can be read.
                        System.Management.ManagementObject service = new System.Management.ManagementObject("Win32_Service.Name='" + ServiceName.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                        service.Get();
                        int ServiceProcessId = Convert.ToInt32(service["ProcessId"]);
                        service.Dispose();
                        // GetProcessById throws if no process has that id. Such an exception is
                        // not caught in this method and reaches the caller.
                        Process selProcess = Process.GetProcessById(ServiceProcessId);
                        Logger.Info(string.Format("Id процесса - {0}", selProcess.Id));
                        Console.WriteLine(string.Format("Id процесса - {0}", selProcess.Id));
                        KillProcess(selProcess);
                        selProcess.Dispose();
                    }
                    else
                    {
                        Logger.Info("Служба не запущена");
                        Console.WriteLine("Служба не запущена");
                    }
                    break;
                }
            }

        }
        /// <summary>
        /// Any status other than Running leads to a Start call. ServiceController.Start returns
        /// once the request is issued, not when the service reaches Running.
        /// </summary>
        public static void Start(string ServiceName)
        {
            Logger.Info("Запускаю службы  - " + ServiceName);
            Console.WriteLine("Запускаю службы  - " + ServiceName);
            foreach (ServiceController control in ServiceController.GetServices())
            {
                if (control.ServiceName == ServiceName)
                {
                    Logger.Info("Статус - " + control.Status.ToString());
                    Console.WriteLine("Статус - " + control.Status.ToString());
                    if (control.Status.ToString() == "Running")
                    {
                        Logger.Info("Служба уже запущена");
                        Console.WriteLine("Служба уже запущена");
                        break;
                    }
                    else
                    {

                        control.Start();
                        Logger.Info("Служба запущена");
                        Console.WriteLine("Служба запущена");
                        break;
                    }
                }
            }

        }
        /// <summary>
        /// A failed kill is caught here, for example access denied or a process that has already
        /// exited. It is logged in full and recorded in the shared Program.error flag instead of
        /// being rethrown.
        /// </summary>
        private static void KillProcess(Process serviceProcess)
        {
            try
            {
                serviceProcess.Kill();
                Logger.Info("Убиваю процесс службы");
                Console.WriteLine("Убиваю процесс службы");
            }
            catch (Exception ex)
            {
                Program.error = true;
                Logger.Error("Ошибка останвки службы \n" + ex.Message + " \n" + ex.StackTrace + " \n" + ex.Source);
                Console.WriteLine("Ошибка останвки службы \n" + ex.Message + " \n" + ex.StackTrace + " \n" + ex.Source);
            }
        }

    }
}
