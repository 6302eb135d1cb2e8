using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// One test at a time: under Mono, tests run in parallel have been seen to crash the test host.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalbeFen.Tests
{
    public class SetupSecurityTests
    {
        /// <summary>
        /// Runs the built program as the installer does, for a new user whose AppData has no
        /// GalbeFen folder yet (Mono keeps AppData under $HOME/.config).
        /// </summary>
        [Fact]
        public void LogsTheFileAndClosesItself()
        {
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string file = Path.Combine(home, "settings.dat");
            Directory.CreateDirectory(home);
            File.WriteAllText(file, "data");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SetupSecurity.exe");

            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\"", exe, file));
            start.UseShellExecute = false;
            start.EnvironmentVariables["HOME"] = home;
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process process = Process.Start(start))
            {
                bool exited = process.WaitForExit(30000);
                if (!exited)
                {
                    process.Kill();
                }
                Assert.True(exited, "SetupSecurity did not close itself");
            }

            string[] log = File.ReadAllLines(Path.Combine(home, ".config", "GalbeFen", "installer.log"));
            Assert.EndsWith(": Running Setup Security", log[0]);
            Assert.EndsWith(": FilePath - " + file, log[1]);
        }
    }
}
