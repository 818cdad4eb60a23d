// Stands in for the Windows service manager off Windows, with the members that ServicesUpdater calls.
// A service is installed as the file <ServiceName>.service in the folder that SERVICES_DIR names (else "services"
// in the temp folder), holding the full path of the service's .exe. A started service is the process of that .exe,
// whose id is kept in <ServiceName>.pid beside it.
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private ServiceController(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get { return GetProcess() != null ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        private static string Folder
        {
            get { return Environment.GetEnvironmentVariable("SERVICES_DIR") ?? Path.Combine(Path.GetTempPath(), "services"); }
        }

        private string PidFile
        {
            get { return Path.Combine(Folder, ServiceName + ".pid"); }
        }

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(Folder))
            {
                return new ServiceController[0];
            }
            return Directory.GetFiles(Folder, "*.service").Select(file => new ServiceController(Path.GetFileNameWithoutExtension(file))).ToArray();
        }

        public void Start()
        {
            string exe = File.ReadAllText(Path.Combine(Folder, ServiceName + ".service")).Trim();
            Process process = Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false });
            File.WriteAllText(PidFile, process.Id.ToString());
        }

        public void Stop()
        {
            Process process = GetProcess();
            if (process != null)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        // The running process of the service, null where it is stopped.
        internal Process GetProcess()
        {
            try
            {
                Process process = Process.GetProcessById(int.Parse(File.ReadAllText(PidFile)));
                return process.HasExited ? null : process;
            }
            catch (Exception exc) when (exc is IOException || exc is ArgumentException)
            {
                return null;
            }
        }
    }
}
