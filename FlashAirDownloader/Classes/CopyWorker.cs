/*
 * Downloads a selection of card items into a local folder one file at a time and reports progress
 * through two events. Execute filters the selection, counts trial use and queues the files.
 * DownloadFile then starts one asynchronous download into a temp folder. Each completion handler
 * picks the destination, moves or discards the temp file, updates the shared FileCopiedEventArgs
 * and starts the next download, so the queue drains as a chain of callbacks. The current item,
 * temp path and retry flag are instance fields shared by those callbacks, so one worker handles
 * one download at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using GalbeFen.Common;

namespace FlashAirDownloader.Classes
{
    public class CopyWorker
    {
        /// <summary>
        /// Files still to download; filled by Execute and drained by one item per completed
        /// download.
        /// </summary>
        private Queue<FlashAirItem> m_files = null;
        private CopySettings m_settings = null;
        /// <summary>
        /// Scratch folder each download lands in before it is moved into the destination tree; set
        /// by the constructor.
        /// </summary>
        private string m_tempLocation = null;

        /// <summary>
        /// State of the download in flight, read later by the completion handler, GetDestination
        /// and CopyFile.
        /// </summary>
        private FlashAirItem m_currentItem = null;
        private string m_tempFile = null;
        private string m_destFile = null;
        /// <summary>
        /// Set after the first failure of the current file so it gets exactly one more attempt;
        /// cleared once that file is settled.
        /// </summary>
        private bool m_retried = false;

        /// <summary>
        /// Checked only after a file completes, so a download already running still finishes and is
        /// counted.
        /// </summary>
        private bool m_cancel = false;
        /// <summary>
        /// Set when Execute stops queueing because the trial allowance ran out; exposed through
        /// TrialMaxReached.
        /// </summary>
        private bool m_trialMaxReached = false;
        
        #region Events
        public event FileCopiedEventHandler FileCopied;
        public delegate void FileCopiedEventHandler(FileCopiedEventArgs args);

        public event FileCopyingEventHandler FileCopying;
        public delegate void FileCopyingEventHandler(FileCopyingEventArgs args);

        /// <summary>
        /// One running tally for the whole batch: Execute creates it, then it is changed after
        /// every file and passed to each FileCopied handler as the same instance.
        /// </summary>
        private FileCopiedEventArgs m_fileCopiedArgs;

        public void RaiseFileCopiedEvent()
        {
            if (FileCopied != null)
            {
                FileCopied(m_fileCopiedArgs);
            }
        }

        /// <summary>
        /// Builds per-file progress that also carries batch figures: the batch start time and the
        /// bytes of files already finished, so the receiver can add this file's bytes. Needs
        /// m_fileCopiedArgs, which Execute sets before any download starts.
        /// </summary>
        public void RaiseFileCopyingEvent(string file, long bytesCopied, long totalBytes)
        {
            if (FileCopying != null)
            {
                FileCopyingEventArgs args = new FileCopyingEventArgs(file, bytesCopied, totalBytes, m_fileCopiedArgs.Start, m_fileCopiedArgs.CurrentBytes, m_fileCopiedArgs.TotalBytes);
                FileCopying(args);
            }
        }
        #endregion Events

        public CopyWorker()
        {
            // The temp folder is a fixed subfolder of the roaming application data folder. Files
            // left there by an earlier run are deleted, and a file that can't be deleted is left
            // in place.
            this.m_tempLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            this.m_tempLocation = Path.Combine(m_tempLocation, @"ProductVendor\FlashAirDownload");

            if (!Directory.Exists(m_tempLocation))
            {
                Directory.CreateDirectory(m_tempLocation);
            }
            else
            {
                foreach (string file in  Directory.EnumerateFiles(m_tempLocation, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }

            }
        }

        public void Execute(IList<FlashAirItem> items, CopySettings settings)
        {
            bool isValid = Licensing.IsValid();
            bool skip = false;
            int skippedFiles = 0;
            this.m_settings = settings;
            m_files = new Queue<FlashAirItem>();
            long totalBytes = 0;

            foreach (FlashAirItem item in items)
            {
                skip = false;

                // Folders in the selection are neither queued nor counted toward the trial.
                if (!item.IsFolder)
                {
                    // Whether the card's file is newer is known only from the shoot date of the
                    // downloaded file, so CopyFile decides for OverwriteIfNewer.
                    if (settings.CopyMode == TCopyMode.OverwriteIfDifferent)
                    {
                        if (! Directory.Exists(settings.DestinationFolder))
                        {
                            Directory.CreateDirectory(settings.DestinationFolder);
                        }

                        // Searches the whole destination tree by file name and compares only the
                        // first hit, by length. An equal size counts as already present, and the
                        // item is skipped without being downloaded.
                        var existing = Directory.GetFiles(settings.DestinationFolder, item.Name, SearchOption.AllDirectories);
                        
                        if (existing != null && existing.Length > 0)
                        {
                            // an identical file exists
                            FileInfo fi = new FileInfo(existing[0]);

                            if (fi.Length == item.SizeInBytes)
                            {
                                skip = true;
                                skippedFiles++;
                            }
                        }

                    }

                    // Trial use is counted per file, including files just skipped. With a fresh
                    // cache starting at 1 and a maximum of 4, four files pass and raise the count
                    // to 5. The fifth finds 5 > 4 and stops the loop, though files already queued
                    // are still downloaded.
                    if (!isValid)
                    {
                        if (GlobalCache.Instance.TrialFileCount > GlobalCache.Instance.TrialFileMax)
                        {
                            this.m_trialMaxReached = true;
                            break;
                        }
                        GlobalCache.Instance.TrialFileCount += 1;
                    }

                    if (!skip)
                    {
                        this.m_files.Enqueue(item);
                        totalBytes += item.SizeInBytes;
                    }
                }
            }

            // TotalFiles is the number queued, so files skipped above show only in SkippedFiles.
            // When nothing is queued, TotalFiles is set to the skipped count instead, which makes
            // IsFinished true on the single event raised (0 of 0 for an empty selection).
            if (this.m_files.Count > 0)
            {
                this.m_fileCopiedArgs = new FileCopiedEventArgs(this.m_files.Count, totalBytes);
                this.m_fileCopiedArgs.SkippedFiles = skippedFiles;
                this.RaiseFileCopiedEvent();
                
                // Returns once the first download has begun; the rest run from the completion
                // handler.
                this.DownloadFile();

            }
            else
            {
                this.m_fileCopiedArgs = new FileCopiedEventArgs(skippedFiles, 0);
                this.m_fileCopiedArgs.SkippedFiles = skippedFiles;
                RaiseFileCopiedEvent();
            }
        }

        /// <summary>
        /// Only sets a flag. The file being downloaded still completes, is moved or skipped and
        /// reported, and then no further item is dequeued.
        /// </summary>
        public void Cancel()
        {
            m_cancel = true;
        }

        /// <summary>
        /// Does nothing on an empty queue, which ends the chain. A new WebClient is made for each
        /// file and disposed in the completion handler.
        /// </summary>
        private void DownloadFile()
        {
            if (this.m_files.Any())
            {                
                WebClient client = new WebClient();
                client.DownloadProgressChanged += client_DownloadProgressChanged;
                client.DownloadFileCompleted += client_DownloadFileCompleted;
                m_currentItem = m_files.Dequeue();
                m_tempFile = Path.Combine(m_tempLocation, m_currentItem.Name);
                // A 0-of-0 progress event marks the start of the new file before any bytes arrive.
                RaiseFileCopyingEvent(m_currentItem.Name, 0, 0);
                client.DownloadFileAsync(m_currentItem.Uri, m_tempFile);
            }
        }

        /// <summary>
        /// Repeats the download of m_currentItem into the same temp path without dequeuing.
        /// </summary>
        private void TryDownloadFileAgain()
        {
            WebClient client = new WebClient();
            client.DownloadProgressChanged += client_DownloadProgressChanged;
            client.DownloadFileCompleted += client_DownloadFileCompleted;
            m_tempFile = Path.Combine(m_tempLocation, m_currentItem.Name);
            RaiseFileCopyingEvent(m_currentItem.Name, 0, 0);
            client.DownloadFileAsync(m_currentItem.Uri, m_tempFile);
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();

            // The first error on a file triggers one retry and returns before any counting, so a
            // retried file is reported only once.
            if (e.Error != null && !m_retried)
            {
                m_retried = true;
                TryDownloadFileAgain();
                return;
            }
            m_retried = false;

            // A file that fails twice is skipped, and the queue goes on.
            if (e.Error != null || !this.CopyFile(m_tempFile, this.GetDestination()))
            {
                m_fileCopiedArgs.SkippedFiles += 1;
            }
            else
            {
                this.m_fileCopiedArgs.FileCount += 1;
            }
            // Bytes are added for failed and skipped files too, so CurrentBytes reaches the queued
            // total once every queued file is processed. The setter also recomputes speed and ETA.
            this.m_fileCopiedArgs.CurrentBytes += m_currentItem.SizeInBytes;
            
            this.m_fileCopiedArgs.File = m_currentItem.File;
            // Marks this event as a per-file report, unlike the first event Execute raises.
            this.m_fileCopiedArgs.Downloaded = true;
            this.RaiseFileCopiedEvent();

            if (!m_cancel)
            {
                DownloadFile();
            }
        }

        /// <summary>
        /// TotalBytesToReceive is -1 when the server sends no length, which FileCopyingEventArgs
        /// turns into 0%.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            RaiseFileCopyingEvent(this.m_currentItem.Name, e.BytesReceived, e.TotalBytesToReceive);
        }

        // The destination folder is built from the filing mode and the shoot date
        // extracted from the downloaded file
        private string GetDestination()
        {
            string dest;
            string itemFile = m_currentItem.Name;

            // Default used by the date modes when the downloaded file yields no shoot date, and by
            // any filing mode not listed below.
            dest = Path.Combine(m_settings.DestinationFolder, "Unknown", itemFile);

            switch (m_settings.FilingMode)
            {
                case TFilingMode.None:
                    dest = Path.Combine(m_settings.DestinationFolder, itemFile);
                    break;
                case TFilingMode.Year:
                    var shootDate = this.GetShootDate(m_tempFile);
                    if (shootDate != null)
                    {
                        dest = Path.Combine(m_settings.DestinationFolder, shootDate.Value.Year.ToString(), itemFile);
                    }
                    break;
                case TFilingMode.YearMonth:
                    shootDate = this.GetShootDate(m_tempFile);
                    if (shootDate != null)
                    {
                        // In this verbatim string each \\ is a format escape for one literal
                        // backslash, so a shoot date in March of year Y gives the nested folders
                        // Y\03.
                        string folder = shootDate.Value.ToString(@"yyyy\\MM");
                        dest = Path.Combine(m_settings.DestinationFolder, folder , itemFile);
                    }
                    break;
                case TFilingMode.YearMonthDay:
                    shootDate = this.GetShootDate(m_tempFile);
                    if (shootDate != null)
                    {
                        // Same escaping, one level deeper: year, month and day folders.
                        string folder = shootDate.Value.ToString(@"yyyy\\MM\\dd");
                        dest = Path.Combine(m_settings.DestinationFolder, folder, itemFile);
                    }
                    break;
            }

            return dest;
        }

        /// <summary>
        /// Returns true only when the temp file was moved into place. It returns false both when no
        /// copy is needed and when the move fails, and the caller counts either case as skipped.
        /// </summary>
        private bool CopyFile(string source, string destination)
        {
            bool retVal = false;
            bool isCopyRequired = false;
            switch (m_settings.CopyMode)
            {
                case TCopyMode.OverwriteAlways:
                    isCopyRequired = true;
                    break;

                case TCopyMode.OverwriteIfDifferent:
                    // Length is the only thing compared: the same size means no copy.
                    if (File.Exists(destination))
                    {
                        FileInfo si = new FileInfo(source);
                        FileInfo di = new FileInfo(destination);
                        if (si.Length != di.Length)
                        {
                            isCopyRequired = true;
                        }
                    }
                    else
                    {
                        isCopyRequired = true;
                    }
                    break;

                // Copies unless both shoot dates are known and the card file's date is not later.
                // Equal dates keep the existing file, and a missing date on either side forces the
                // copy.
                case TCopyMode.OverwriteIfNewer:
                    if (File.Exists(destination))
                    {
                        var sourceShootDate = this.GetShootDate(source);
                        if (sourceShootDate != null)
                        {
                            var destShootDate = this.GetShootDate(destination);

                            // if the current source is newer than the destination,
                            // we overwrite
                            if (destShootDate != null)
                            {
                                if (sourceShootDate > destShootDate)
                                {
                                    isCopyRequired = true;
                                }
                            }
                            else
                            {
                                isCopyRequired = true;
                            }

                        }
                        else
                        {
                            isCopyRequired = true;
                        }
                    }
                    else
                    {
                        isCopyRequired = true;
                    }
                    break;

            }
            
            // New files are always copied
            if (isCopyRequired)
            {                
                // A destination that is locked or can't be written skips the file.
                try
                {
                    // The existing file is deleted first because File.Move throws when the target
                    // already exists.
                    if (File.Exists(destination))
                    {
                        File.Delete(destination);
                    }

                    string folder = Path.GetDirectoryName(destination);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    // Moving rather than copying empties the temp folder as files are filed.
                    // Exceptions other than the two caught below propagate.
                    File.Move(source, destination);
                    retVal = true;
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
            else
            {
                try
                {
                    // A temp file that isn't needed is discarded. A failed delete is ignored, and
                    // the constructor's sweep removes the file on a later run.
                    File.Delete(source);
                }
                catch { }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the date from the file's contents, so it needs a file already on local disk;
        /// callers treat null as an unknown date.
        /// </summary>
        private DateTime? GetShootDate(string file)
        {
            return MediaInfo.GetShootDate(file);

        }

        /// <summary>
        /// True after an Execute that stopped queueing at the trial limit.
        /// </summary>
        public bool TrialMaxReached
        {
            get { return this.m_trialMaxReached; }
        }
    }
}
