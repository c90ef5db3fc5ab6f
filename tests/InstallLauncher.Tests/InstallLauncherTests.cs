/*
 * Runs the built launcher end to end, starting InstallLauncher.dll under dotnet with its own
 * TMPDIR for each run. Each run must exit with code 0 and leave exactly one .log file, whose text
 * the test then checks. The tests write a shell script named setup.sh into a shared temporary
 * folder, either executable or not, and pass its path as the argument. The cases cover a normal
 * launch that must be waited for, no argument or a blank one, a path that does not exist, and a
 * script whose start fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using Xunit;

namespace Installer.InstallLauncher.Tests
{
    /// <summary>
    /// Runs the built launcher as its own process, as its users do, with TMPDIR pointed at a fresh
    /// folder so that the run's log file lands there.
    /// </summary>
    [UnsupportedOSPlatform("windows")]
    public class InstallLauncherTests
    {
        /// <summary>
        /// xUnit builds a new instance for each Fact, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("InstallLauncherTests").FullName;

        private string Run(params string[] args)
        {
            // This is a fresh folder for each call, so Assert.Single sees only this run's log,
            // even when one test calls Run twice.
            string tmp = Directory.CreateTempSubdirectory("InstallLauncherTmp").FullName;
            var info = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "InstallLauncher.dll"));
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            info.Environment["TMPDIR"] = tmp;

            using (var process = Process.Start(info))
            {
                // WaitForExit returns false after 60 seconds, which fails the test.
                Assert.True(process.WaitForExit(60000));
                // Every case expects exit code 0, including the failure cases.
                Assert.Equal(0, process.ExitCode);
            }
            // Fails on zero or several logs, and otherwise returns the single path.
            return Assert.Single(Directory.GetFiles(tmp, "*.log"));
        }

        private string WriteScript(string body, bool runnable)
        {
            string path = Path.Combine(folder, "setup.sh");
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            if (runnable)
            {
                // Adds only the owner's execute bit to the existing mode.
                File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute);
            }
            return path;
        }

        [Fact]
        public void LaunchesTheInstallerWaitsForItAndLogsToOneFilePerRun()
        {
            string marker = Path.Combine(folder, "marker");
            // The marker is written after a one-second sleep, so it exists after Run only if the
            // launcher waited for the script to exit.
            string installer = WriteScript(string.Format("sleep 1\necho done > '{0}'", marker), true);

            string log = Run(installer);

            Assert.True(File.Exists(marker));
            // The name is "InstallLauncher_", digits, then two positive numbers joined by hyphens,
            // "_", then three non-negative numbers separated by apostrophes.
            Assert.Matches(@"^InstallLauncher_\d+-[1-9]\d*-[1-9]\d*_(0|[1-9]\d*)'(0|[1-9]\d*)'(0|[1-9]\d*)\.log$", Path.GetFileName(log));
            string text = File.ReadAllText(log);
            // Exactly two entries, each made of a CRLF, a "Log Entry : " line, one text line and a
            // blank line.
            Assert.Matches(@"^(\r\nLog Entry : [^\n]+\n[^\n]+\n\n){2}$", text);
            Assert.Contains(string.Format("Main method --> Executable to launch: {0}\n", installer), text);
            Assert.Contains(string.Format("Launching process [{0}]\n", installer), text);
        }

        [Fact]
        public void NoOrBlankArgumentIsLoggedAndLaunchesNothing()
        {
            foreach (string[] args in new[] { new string[0], new[] { "  " } })
            {
                string text = File.ReadAllText(Run(args));

                Assert.Contains("Expected parameter(s) was not supplied", text);
                Assert.DoesNotContain("Launching process", text);
            }
        }

        [Fact]
        public void MissingInstallerIsLoggedAndLaunchesNothing()
        {
            string missing = Path.Combine(folder, "missing.sh");

            string text = File.ReadAllText(Run(missing));

            Assert.Contains(string.Format("Filename [{0}] does not exists.", missing), text);
            Assert.DoesNotContain("Launching process", text);
        }

        [Fact]
        public void StartFailureIsLoggedAndTheLauncherStillExitsNormally()
        {
            // The script is not executable, so starting it fails.
            string installer = WriteScript("exit 0", false);

            string text = File.ReadAllText(Run(installer));

            // \S requires a non-empty message after the tab.
            Assert.Matches(@"Exception in LaunchProcess --> \n\tMessage: \S", text);
            Assert.DoesNotContain("Exception in Main", text);
        }
    }
}
