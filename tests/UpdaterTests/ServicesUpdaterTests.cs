/*
 * Runs ServicesUpdater.exe against a service that is installed as a file in the folder
 * SERVICES_DIR names. It also calls MyService directly to stop a service by killing its process.
 * StartService has to run before Fixture.Run, because it sets that variable, registers the service
 * and starts its first version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using ServicesUpdater;
using Xunit;

namespace UpdaterTests
{
    public class ServicesUpdaterTests : IDisposable
    {
        private readonly string dir = Fixture.NewFolder("ServicesUpdater.exe", "WindowsServices.dll");

        // Installs the service <name>, running its <name>.exe of the version from the folder; gives its process id.
        private int StartService(string name, string version)
        {
            string services = Path.Combine(dir, "services");
            // This is set in the test process, so MyService calls made here and the updater
            // started by Fixture.Run, which inherits the environment, share this folder.
            Environment.SetEnvironmentVariable("SERVICES_DIR", services);
            Directory.CreateDirectory(services);
            Fixture.Compile(Path.Combine(dir, name + ".exe"), version);
            File.WriteAllText(Path.Combine(dir, name + ".exe.config"), "mine");
            // The service is launched with the exe's own folder as its working directory, so its
            // started-<version>.txt marker lands in dir.
            File.WriteAllText(Path.Combine(services, name + ".service"), Path.Combine(dir, name + ".exe"));
            MyService.Start(name);
            return Fixture.Started(dir, version);
        }

        public void Dispose()
        {
            Fixture.End(dir);
        }

        [Fact]
        public void AnotherVersionStopsTheServiceReplacesItsFilesAndStartsItAgain()
        {
            int old = StartService("Delta", "1.0.0.0");
            Fixture.Config(dir, "ServicesUpdater", "ServiceName", "Delta", "ReleaseUrl", Fixture.Archive(dir, "Delta", "2.0.0.0"));

            Fixture.Run(dir, "ServicesUpdater");

            Assert.False(Fixture.Alive(old));
            Assert.True(Fixture.Alive(Fixture.Started(dir, "2.0.0.0")));
            Assert.Equal("2.0.0.0", FileVersionInfo.GetVersionInfo(Path.Combine(dir, "Delta.exe")).FileVersion);
            Assert.Equal("2.0.0.0", File.ReadAllText(Path.Combine(dir, "data.txt")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(dir, "Delta.exe.config")));
            Assert.False(File.Exists(Path.Combine(dir, "OtherUpdater.exe")));
            Assert.Contains("Служба запущена", Fixture.Log(dir));
        }

        [Fact]
        public void SameVersionKeepsTheServiceRunning()
        {
            int old = StartService("Epsilon", "1.0.0.0");
            Fixture.Config(dir, "ServicesUpdater", "ServiceName", "Epsilon", "ReleaseUrl", Fixture.Archive(dir, "Epsilon", "1.0.0.0"));

            Fixture.Run(dir, "ServicesUpdater");

            Assert.True(Fixture.Alive(old));
            Assert.False(File.Exists(Path.Combine(dir, "data.txt")));
        }

        [Fact]
        public void StopByKillProcessEndsARunningServiceAndLeavesAStoppedOneAlone()
        {
            int process = StartService("Zeta", "1.0.0.0");
            Assert.NotEqual(0, process);

            MyService.StopByKillProcess("Zeta");

            // Status is read from the pid file, so once the process named there exits, the service
            // reports Stopped.
            Assert.True(Process.GetProcessById(process).WaitForExit(5000));
            Assert.Equal(ServiceControllerStatus.Stopped, ServiceController.GetServices().Single(control => control.ServiceName == "Zeta").Status);

            // The second call meets a service that is already stopped. Only the log after the last
            // stop message for Zeta is searched, so earlier entries in the same day's log do not
            // count.
            MyService.StopByKillProcess("Zeta");

            string log = Fixture.Log(Directory.GetCurrentDirectory());
            Assert.Contains("Служба не запущена", log.Substring(log.LastIndexOf("Останавливаю службу  - Zeta")));
        }
    }
}
