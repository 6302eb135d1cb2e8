using System;
using System.IO;
using System.Linq;
using System.Threading;
using FlashAirDownloader.Classes;
using Microsoft.Win32;
using Xunit;

namespace GalbeFen.Tests
{
    /// <summary>
    /// FlashAirDownloader's Classes, compiled in, with a card that is a temporary folder read
    /// through a file: URL. The trial lets four files through a run, so these tests download four
    /// in all.
    /// </summary>
    public class FlashAirDownloaderTests
    {
        private static readonly string Card = NewFolder();

        /// <summary>
        /// GlobalCache keeps the card's address from its first read; the user's own setting is
        /// then put back.
        /// </summary>
        static FlashAirDownloaderTests()
        {
            Directory.CreateDirectory(Path.Combine(Card, "DCIM"));
            object url = Helpers.GetRegValue(Constants.COMPANY_NAME, Constants.FLASHAIR_URL);
            Helpers.WriteRegValue(Constants.COMPANY_NAME, Constants.FLASHAIR_URL, new Uri(Card).AbsoluteUri);
            try
            {
                Assert.Equal(new Uri(Card).AbsoluteUri, GlobalCache.Instance.FlashAirBaseUrl);
            }
            finally
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + Constants.COMPANY_NAME, true))
                {
                    if (url == null)
                    {
                        key.DeleteValue(Constants.FLASHAIR_URL);
                    }
                    else
                    {
                        key.SetValue(Constants.FLASHAIR_URL, url);
                    }
                }
            }
        }

        [Fact]
        public void FilesThatFailAreSkippedAndTheDownloadFinishes()
        {
            string dest = NewFolder();
            File.Copy(Data("shot.jpg"), Path.Combine(Card, "DCIM", "blocked.jpg"));
            // a folder where the file is to go: the move into place fails
            Directory.CreateDirectory(Path.Combine(dest, "blocked.jpg"));

            FileCopiedEventArgs last = Download(dest, TCopyMode.OverwriteAlways, "missing.jpg", "blocked.jpg");

            Assert.Equal(2, last.SkippedFiles);
            Assert.Equal(0, last.FileCount);
        }

        [Fact]
        public void OverwriteIfNewerReplacesOnlyFilesShotEarlier()
        {
            string dest = NewFolder();
            File.Copy(Data("shot.jpg"), Path.Combine(Card, "DCIM", "a.jpg"));
            File.Copy(Data("shot.jpg"), Path.Combine(Card, "DCIM", "b.jpg"));
            File.Copy(Data("older.jpg"), Path.Combine(dest, "a.jpg"));
            File.Copy(Data("newer.jpg"), Path.Combine(dest, "b.jpg"));

            Download(dest, TCopyMode.OverwriteIfNewer, "a.jpg", "b.jpg");

            Assert.Equal(File.ReadAllBytes(Data("shot.jpg")), File.ReadAllBytes(Path.Combine(dest, "a.jpg")));
            Assert.Equal(File.ReadAllBytes(Data("newer.jpg")), File.ReadAllBytes(Path.Combine(dest, "b.jpg")));
        }

        [Fact]
        public void CurrentFolderOfAFileIsItsFolderAndUpLeadsToTheParent()
        {
            Assert.Equal("/DCIM/100", new FlashAirItem(1, false, "/DCIM/100/IMG_0001.JPG", 705).CurrentFolder);
            Assert.Equal("/DCIM", new FlashAirItem(0, true, "/DCIM/100/..").PreviousFolder);
        }

        /// <summary>
        /// Downloads the card's files of these names, filed under no date, and returns the last
        /// FileCopied event: the one that brings the bytes done up to the total.
        /// </summary>
        private static FileCopiedEventArgs Download(string dest, TCopyMode copyMode, params string[] names)
        {
            CopySettings settings = new CopySettings();
            settings.DestinationFolder = dest;
            settings.FilingMode = TFilingMode.None;
            settings.CopyMode = copyMode;
            FileCopiedEventArgs last = null;
            ManualResetEvent done = new ManualResetEvent(false);

            CopyWorker worker = new CopyWorker();
            worker.FileCopied += args =>
            {
                last = args;
                if (args.CurrentBytes >= args.TotalBytes)
                {
                    done.Set();
                }
            };
            worker.Execute(names.Select((name, i) => new FlashAirItem(i + 1, false, "/DCIM/" + name, 705)).ToList(), settings);

            Assert.True(done.WaitOne(20000), "the download did not finish");
            return last;
        }

        private static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }
    }
}
