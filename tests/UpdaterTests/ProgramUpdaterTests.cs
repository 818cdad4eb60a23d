/*
 * Runs ProgramUpdater.exe under mono in a fresh folder for each test, against a zip release of
 * another or the same version. Prepare has to come before Fixture.Run, since it writes the config
 * the updater reads and starts the process the updater should close. Each test then checks the
 * files, the started-<version>.txt marker and the day's log.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UpdaterTests
{
    public class ProgramUpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes.
        /// </summary>
        private readonly string dir = Fixture.NewFolder("ProgramUpdater.exe");
        private Process running;

        // The current <name>.exe and, as the running program, a native process named <name>.
        private void Prepare(string name, string currentVersion, string releaseUrl, string logsPath = null)
        {
            Fixture.Compile(Path.Combine(dir, name + ".exe"), currentVersion);
            // The local config holds "mine", while the archive's copy holds the version, so a test
            // can tell which one survived.
            File.WriteAllText(Path.Combine(dir, name + ".exe.config"), "mine");
            Fixture.Config(dir, "ProgramUpdater", "ProgramName", name, "ReleaseUrl", releaseUrl, "LogsPath", logsPath ?? dir);
            running = Fixture.StartNative(dir, name);
        }

        public void Dispose()
        {
            if (running != null && !running.HasExited) running.Kill();
            Fixture.End(dir);
        }

        [Fact]
        public void AnotherVersionClosesTheProgramReplacesItsFilesAndStartsIt()
        {
            Prepare("Alpha", "1.0.0.0", Fixture.Archive(dir, "Alpha", "2.0.0.0"));

            Fixture.Run(dir, "ProgramUpdater");

            Assert.True(running.WaitForExit(5000));
            Assert.NotEqual(0, Fixture.Started(dir, "2.0.0.0"));
            Assert.Equal("2.0.0.0", FileVersionInfo.GetVersionInfo(Path.Combine(dir, "Alpha.exe")).FileVersion);
            Assert.Equal("2.0.0.0", File.ReadAllText(Path.Combine(dir, "data.txt")));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(dir, "Alpha.exe.config")));
            Assert.False(File.Exists(Path.Combine(dir, "OtherUpdater.exe")));
            Assert.False(Directory.Exists(Path.Combine(dir, "update")));
            Assert.Contains("Перезаписываю файл: Alpha.exe", Fixture.Log(dir));
        }

        [Fact]
        public void LogsFolderThatCannotBeMadeDoesNotStopTheUpdate()
        {
            string notAFolder = Path.Combine(dir, "not-a-folder");
            // A plain file at the logs path means no logs folder can be made there, yet the update
            // must still finish.
            File.WriteAllText(notAFolder, "");
            Prepare("Eta", "1.0.0.0", Fixture.Archive(dir, "Eta", "2.0.0.0"), notAFolder);

            Fixture.Run(dir, "ProgramUpdater");

            Assert.Equal("2.0.0.0", File.ReadAllText(Path.Combine(dir, "data.txt")));
            Assert.NotEqual(0, Fixture.Started(dir, "2.0.0.0"));
        }

        [Fact]
        public void SameVersionLeavesTheProgramAlone()
        {
            Prepare("Beta", "1.0.0.0", Fixture.Archive(dir, "Beta", "1.0.0.0"));

            Fixture.Run(dir, "ProgramUpdater");

            Assert.False(running.HasExited);
            Assert.False(File.Exists(Path.Combine(dir, "data.txt")));
            // No started-* marker means the updater launched no version at all.
            Assert.Empty(Directory.GetFiles(dir, "started-*"));
            Assert.Contains("END", Fixture.Log(dir));
        }

        [Fact]
        public void UnreadableReleaseIsLoggedAsErrorAndMissingSettingGetsItsDefault()
        {
            Fixture.Compile(Path.Combine(dir, "Gamma.exe"), "1.0.0.0");
            // ProgramName is left out so the test can check that the updater writes it back with
            // its default value. The release URL names no file, so the download fails.
            Fixture.Config(dir, "ProgramUpdater", "ReleaseUrl", "file:///nowhere/release.zip", "LogsPath", dir);

            Fixture.Run(dir, "ProgramUpdater");

            Assert.Contains("Ошибка при скачивании архива", Fixture.Log(dir, "Erorr-Log"));
            Assert.Contains("Ошибка при скачивании архива", Fixture.Log(dir));
            Assert.Contains("key=\"ProgramName\" value=\"NameOfProgram\"", File.ReadAllText(Path.Combine(dir, "ProgramUpdater.exe.config")));
            Assert.Equal("1.0.0.0", FileVersionInfo.GetVersionInfo(Path.Combine(dir, "Gamma.exe")).FileVersion);
        }
    }
}
