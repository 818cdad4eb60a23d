using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Microsoft.CSharp;
using Xunit;

namespace UpdaterTests
{
    // A fresh folder with an updater in it, the programs it updates and the archive it updates them from.
    static class Fixture
    {
        public static string NewFolder(params string[] binaries)
        {
            string dir = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in binaries)
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file));
            }
            return dir;
        }

        // A program of the given version that writes its process id into started-<version>.txt in its current folder, then waits.
        public static void Compile(string exe, string version)
        {
            string source = "[assembly: System.Reflection.AssemblyFileVersion(\"" + version + "\")] class P { static void Main() {"
                + " System.IO.File.WriteAllText(\"started-" + version + ".txt\","
                + " System.Diagnostics.Process.GetCurrentProcess().Id.ToString()); System.Threading.Thread.Sleep(120000); } }";
            var options = new CompilerParameters(new[] { "System.dll" }) { GenerateExecutable = true, OutputAssembly = exe };
            Assert.False(new CSharpCodeProvider().CompileAssemblyFromSource(options, source).Errors.HasErrors);
        }

        // The file:// URL of a zip with <name>-main/: <name>.exe of the version, data.txt, <name>.exe.config and OtherUpdater.exe.
        public static string Archive(string dir, string name, string version)
        {
            string source = Path.Combine(dir, "release"), main = Path.Combine(source, name + "-main");
            Directory.CreateDirectory(main);
            Compile(Path.Combine(main, name + ".exe"), version);
            File.WriteAllText(Path.Combine(main, "data.txt"), version);
            File.WriteAllText(Path.Combine(main, name + ".exe.config"), version);
            File.WriteAllText(Path.Combine(main, "OtherUpdater.exe"), version);
            ZipFile.CreateFromDirectory(source, source + ".zip");
            Directory.Delete(source, true);
            return new Uri(source + ".zip").AbsoluteUri;
        }

        // Writes <updater>.exe.config with the settings, given as key, value, key, value...
        public static void Config(string dir, string updater, params string[] settings)
        {
            string adds = "";
            for (int i = 0; i < settings.Length; i += 2)
            {
                adds += "<add key=\"" + settings[i] + "\" value=\"" + settings[i + 1] + "\" />";
            }
            File.WriteAllText(Path.Combine(dir, updater + ".exe.config"), "<configuration><appSettings>" + adds + "</appSettings></configuration>");
        }

        // Runs the updater the way a user does, in the folder, and waits for its end.
        public static void Run(string dir, string updater)
        {
            var info = new ProcessStartInfo("mono", updater + ".exe") { WorkingDirectory = dir, UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(120000));
            }
        }

        // A native program named like the program to update, as its running process (a managed one shows as mono).
        public static Process StartNative(string dir, string name)
        {
            string file = Path.Combine(dir, name);
            File.Copy("/bin/sleep", file);
            return Process.Start(new ProcessStartInfo(file, "300") { UseShellExecute = false });
        }

        // The id of the process that started-<version>.txt names, 0 where that version has not started within 20 s.
        public static int Started(string dir, string version)
        {
            string file = Path.Combine(dir, "started-" + version + ".txt");
            for (int i = 0; i < 40 && !(File.Exists(file) && File.ReadAllText(file) != ""); i++)
            {
                Thread.Sleep(500);
            }
            return File.Exists(file) ? int.Parse(File.ReadAllText(file)) : 0;
        }

        public static bool Alive(int id)
        {
            try
            {
                return !Process.GetProcessById(id).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        // Ends every fixture program that started in the folder, then deletes it.
        public static void End(string dir)
        {
            foreach (string file in Directory.GetFiles(dir, "started-*.txt"))
            {
                int id = int.Parse(File.ReadAllText(file));
                if (Alive(id))
                {
                    Process.GetProcessById(id).Kill();
                }
            }
            Directory.Delete(dir, true);
        }

        public static string Log(string dir, string kind = "Log")
        {
            string file = Path.Combine(dir, "Logs", "Updater-" + kind + "_" + DateTime.Today.ToString("dd-MM-yyyy") + ".log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }
    }
}
