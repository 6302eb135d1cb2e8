/*
 * Calls the shared library's helpers one at a time on a file named on the command line, or on this
 * program's own assembly when none is given. Each call goes through Show, which prints either the
 * result or the exception's type and message. A call that fails on this platform does not stop the
 * ones after it.
 */
using System;
using System.Diagnostics;
using System.IO;
using GalbeFen.Common;

namespace GalbeFen.Examples
{
    /// <summary>
    /// Calls each purpose of GalbeFen.Common once, on the file given as the first argument, and
    /// prints what comes back (or the error, where a call needs Windows).
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // With no argument, the running assembly's own file is the input, so the file-based
            // calls always have a file to read.
            string file = args.Length > 0 ? args[0] : typeof(Program).Assembly.Location;

            // One day, two hours, zero minutes and three seconds, which the tests show printing as
            // "1 day 2 hours 0 min 3 secs".
            Show("TimeUtil.ToString", () => TimeUtil.ToString(new TimeSpan(1, 2, 0, 3), false));
            Show("FileUtil.GetFormattedFileSize", () => FileUtil.GetFormattedFileSize(new FileInfo(file).Length, 2));
            Show("FileUtil.IsImage", () => FileUtil.IsImage(file));
            Show("FileUtil.GetBackupFileName", () =>
            {
                string backup = FileUtil.GetBackupFileName(file);
                // The backup is made and then removed, so the run leaves no extra file; the
                // returned text ends with whether the removal worked.
                File.Copy(file, backup);
                FileUtil.DeleteIfExists(backup);
                return backup + " (copied, then deleted: " + !File.Exists(backup) + ")";
            });
            // This acts on the input file itself, not on a copy.
            Show("FileUtil.GiveEveryoneFullControl", () => { FileUtil.GiveEveryoneFullControl(file); return "done"; });
            Show("AppConfigWriter", () =>
            {
                // The value is read straight back, so the printed text is the stamp just stored.
                AppConfigWriter.SetValue("LastRun", FileUtil.TimeStamp);
                return AppConfigWriter.GetStringSetting("LastRun");
            });
            Show("ErrorLogger.LogError", () =>
            {
                ErrorLogger.LogError("GalbeFen.Example", "Example error", new Exception("example"), EventLogEntryType.Information);
                return "written";
            });
            Show("EmailHelper.EmailException", () =>
            {
                EmailHelper.EmailException("Example", "example@company.example", new Exception("example"));
                return "handed to the mail server (failures are swallowed)";
            });
            Show("OSUtil.GetOperatingSystem", () => OSUtil.GetOperatingSystem());
            Show("OSUtil.GetProgramFilesFolder", () => OSUtil.GetProgramFilesFolder(true));
            Show("OSUtil.AppDataPath", () => OSUtil.AppDataPath);
            Show("OSUtil.ComputerName", () => OSUtil.ComputerName);
            Show("OSUtil.ComputerIdentifier", () => OSUtil.ComputerIdentifier);
            Show("OSUtil.ComputerSID", () => OSUtil.ComputerSID);
            Show("OSUtil.CPUId", () => OSUtil.CPUId);
            Show("OSUtil.NetworkMACAddress", () => OSUtil.NetworkMACAddress);
            Show("OSUtil.Domain", () => OSUtil.Domain);
            Show("OSUtil.IPAddress", () => OSUtil.IPAddress);
        }

        /// <summary>
        /// The result is formatted inside the try, so an exception from the call or from its
        /// ToString is printed instead of ending the program.
        /// </summary>
        static void Show(string name, Func<object> call)
        {
            try
            {
                Console.WriteLine("{0}: {1}", name, call());
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: {1}: {2}", name, ex.GetType().Name, ex.Message);
            }
        }
    }
}
