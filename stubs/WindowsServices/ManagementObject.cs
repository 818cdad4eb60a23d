// Stands in for WMI off Windows: a Win32_Service.Name='<name>' object of the stand-in service manager, whose
// ProcessId is the id of the service's process, 0 where it is stopped.
using System.Linq;
using System.ServiceProcess;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly string path;
        private uint processId;

        public ManagementObject(string path)
        {
            this.path = path;
        }

        public object this[string propertyName]
        {
            get
            {
                if (propertyName != "ProcessId")
                {
                    throw new ArgumentException("Not found: " + propertyName);
                }
                return processId;
            }
        }

        public void Get()
        {
            int start = path.IndexOf('\'') + 1;
            string name = path.Substring(start, path.LastIndexOf('\'') - start).Replace("\\'", "'").Replace("\\\\", "\\");
            ServiceController service = ServiceController.GetServices().FirstOrDefault(control => control.ServiceName == name);
            Diagnostics.Process process = service == null ? null : service.GetProcess();
            processId = process == null ? 0 : (uint)process.Id;
        }

        // Holds no handle of its own.
        public void Dispose()
        {
        }
    }
}
