/*
 * xUnit tests for the shared library: time and size formatting, backup names and deletion, the
 * config writer, the event log, operating-system lookups, registry helpers and EXIF shoot dates.
 * Tests that touch the registry or the file system use fresh random names. The config test runs in
 * an AppDomain of its own. The OS tests only assert where the platform makes the answer knowable.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using GalbeFen.Common;
using Microsoft.Win32;
using Xunit;

namespace GalbeFen.Tests
{
    public class TimeUtilTests
    {
        [Fact]
        public void ShowsEveryUnitBelowTheLargestEvenWhenZero()
        {
            TimeSpan span = new TimeSpan(1, 2, 0, 3);

            // "0 min" stays in the text because it lies below the largest unit shown; the short
            // form uses one-letter units.
            Assert.Equal("1 day 2 hours 0 min 3 secs", TimeUtil.ToString(span, false));
            Assert.Equal("1d 2h 0m 3s", TimeUtil.ToString(span, true));
        }

        /// <summary>
        /// A count of one drops the plural (1 hour, 1 sec), and an all-zero span prints as "0s"
        /// even in the long form.
        /// </summary>
        [Theory]
        [InlineData(2, 1, 2, 1, "2 days 1 hour 2 mins 1 sec")]
        [InlineData(0, 0, 0, 0, "0s")]
        public void PluralsAndZero(int days, int hours, int minutes, int seconds, string expected)
        {
            Assert.Equal(expected, TimeUtil.ToString(new TimeSpan(days, hours, minutes, seconds), false));
        }

        [Fact]
        public void ShowsMillisecondsBelowOneSecond()
        {
            // Below one second the text switches to milliseconds.
            Assert.Equal("500ms", TimeUtil.ToString(TimeSpan.FromMilliseconds(500), true));
        }
    }

    public class FileUtilTests
    {
        /// <summary>
        /// 1536 bytes is 1.5 Kb, shown as "2 Kb" with no decimals and "1.50 Kb" with two.
        /// 3377699720527872 is 3 × 1024^5, which still shows in Tb as 3072.0.
        /// </summary>
        [Theory]
        [InlineData(500, 0, "500 B")]
        [InlineData(1536, 0, "2 Kb")]
        [InlineData(1536, 2, "1.50 Kb")]
        [InlineData(1048576, 3, "1.000 Mb")]
        [InlineData(3377699720527872d, 1, "3072.0 Tb")]
        public void FormattedFileSize(double bytes, int decimals, string expected)
        {
            // The invariant culture fixes the decimal point, so "1.50" cannot turn into "1,50"
            // under another culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            Assert.Equal(expected, FileUtil.GetFormattedFileSize(bytes, decimals));
        }

        [Fact]
        public void BackupFileNameStampsTheNameAndKeepsFolderAndExtension()
        {
            string folder = Path.Combine("logs", "app");

            // The stamp is eight digits, an underscore and six digits, placed after the name and
            // before the extension, with the folder kept in front.
            Assert.Matches("^" + Regex.Escape(Path.Combine(folder, "app_")) + @"\d{8}_\d{6}\.log$",
                FileUtil.GetBackupFileName(Path.Combine(folder, "app.log")));
            // A name without an extension gets the stamp at its end.
            Assert.Matches(@"^notes_\d{8}_\d{6}$", FileUtil.GetBackupFileName("notes"));
        }

        [Fact]
        public void DeleteIfExistsDeletesAndIgnoresMissingFile()
        {
            string file = Path.GetTempFileName();

            FileUtil.DeleteIfExists(file);
            // This second call meets a file that no longer exists and must not throw.
            FileUtil.DeleteIfExists(file);

            Assert.False(File.Exists(file));
        }
    }

    public class AppConfigWriterTests
    {
        /// <summary>
        /// Under Mono the config file is read once, at the first read of any section (a download
        /// through WebClient reads one), and RefreshSection does not read it again: so the test
        /// runs in an AppDomain of its own, with a config file of its own, and sets every value
        /// before its first read.
        /// </summary>
        [Fact]
        public void SetValuesAreReadBackByType()
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            AppDomain domain = AppDomain.CreateDomain("AppConfigWriterTests", null, setup);
            try
            {
                domain.DoCallBack(ReportFailureAsText);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(setup.ConfigurationFile);
            }
        }

        /// <summary>
        /// xunit's assertion failures can't be serialized back to the test's AppDomain.
        /// </summary>
        private static void ReportFailureAsText()
        {
            try
            {
                SetAndReadBack();
            }
            catch (Exception e)
            {
                // Only the message crosses back; the original exception type and stack trace are
                // lost.
                throw new Exception(e.Message);
            }
        }

        private static void SetAndReadBack()
        {
            AppConfigWriter.SetValue("Answer", 41);
            // The second write must replace the first, so the read below gives 42.
            AppConfigWriter.SetValue("Answer", 42);
            AppConfigWriter.SetValue("Text", "ten");
            AppConfigWriter.SetValue("Flag", "TRUE");

            Assert.Equal("42", AppConfigWriter.GetStringSetting("Answer"));
            Assert.Equal(42, AppConfigWriter.GetIntSetting("Answer"));
            // A missing key reads as -1 and a non-numeric value as 0, while "TRUE" reads as true
            // and "ten" as false.
            Assert.Equal(-1, AppConfigWriter.GetIntSetting("NoSuchKey"));
            Assert.Equal(0, AppConfigWriter.GetIntSetting("Text"));
            Assert.True(AppConfigWriter.GetBoolSetting("Flag"));
            Assert.False(AppConfigWriter.GetBoolSetting("Text"));
        }
    }

    public class ErrorLoggerTests
    {
        [Fact]
        public void WritesTheErrorToTheEventLog()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Mono keeps a local event log in this folder, so the entry can be read back without a
            // system log.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);

            ErrorLogger.LogError("GalbeFen.Tests", "Copy failed", new InvalidOperationException("disk full"), EventLogEntryType.Error);

            EventLog log = new EventLog(EventLog.LogNameFromSourceName("GalbeFen.Tests", "."));
            // The entry just written is the last one in the log.
            EventLogEntry entry = log.Entries.Cast<EventLogEntry>().Last();
            Assert.Equal("GalbeFen.Tests", entry.Source);
            Assert.Equal(EventLogEntryType.Error, entry.EntryType);
            Assert.Contains("Copy failed", entry.Message);
            // The message carries both the text passed in and the exception's type name, ending in
            // "Exception", with its message.
            Assert.Contains("Exception: disk full", entry.Message);
        }
    }

    public class OSUtilTests
    {
        [Fact]
        public void ProgramFilesFallsBackWhenTheLookupIsEmpty()
        {
            // Both arguments must yield a non-empty folder on any platform.
            Assert.False(string.IsNullOrEmpty(OSUtil.GetProgramFilesFolder(true)));
            Assert.False(string.IsNullOrEmpty(OSUtil.GetProgramFilesFolder(false)));
        }

        [Fact]
        public void OperatingSystemOutsideWindowsIsUnknown()
        {
            // Only on Unix is the expected answer known; elsewhere the test asserts nothing.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                Assert.Equal(OSUtil.OSVersion.Unknown, OSUtil.GetOperatingSystem());
            }
        }

        [Fact]
        public void NetworkMACAddressIsNotTheLoopbacks()
        {
            var others = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(nic => nic.GetPhysicalAddress().ToString()).ToList();

            // The expected address is that of the first non-loopback interface; a machine with
            // only loopback skips the check.
            if (others.Count > 0)
            {
                Assert.Equal(others[0], OSUtil.NetworkMACAddress);
            }
        }
    }

    public class HelpersTests
    {
        [Fact]
        public void WrittenValueIsReadBackAndMissingReadsNull()
        {
            // A fresh key name keeps the test apart from the program's real settings and from
            // earlier runs.
            string key = @"GalbeFen.Tests" + Guid.NewGuid().ToString("N");
            try
            {
                Helpers.WriteRegValue(key, "FilingMode", 2);
                Helpers.WriteRegValue(key, "FlashAirUrl", "http://127.0.0.1:8080");

                // The int comes back as an int because WriteRegValue stores it as a DWORD.
                Assert.Equal(2, Helpers.GetRegValue(key, "FilingMode"));
                Assert.Equal("http://127.0.0.1:8080", Helpers.GetRegValue(key, "FlashAirUrl"));
                // A missing value and a missing key both read as null.
                Assert.Null(Helpers.GetRegValue(key, "CopyMode"));
                Assert.Null(Helpers.GetRegValue(key + "Missing", "CopyMode"));
            }
            finally
            {
                // Passing false means no error is raised if the key was never created.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + key, false);
            }
        }
    }

    public class MediaInfoTests
    {
        [Fact]
        public void ShootDateIsTheExifDateTimeOriginal()
        {
            string jpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "shot.jpg");

            // The expected date is the DateTimeOriginal stored in the test image.
            Assert.Equal(new DateTime(2023, 7, 14, 9, 30, 5), MediaInfo.GetShootDate(jpeg));
        }

        [Fact]
        public void NoShootDateForAFileThatIsNotAnImage()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "not an image");

            // The file cannot be decoded, GetShootDate catches the failure, and the result is
            // null.
            Assert.Null(MediaInfo.GetShootDate(file));
        }
    }
}
