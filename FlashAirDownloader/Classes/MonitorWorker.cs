using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FlashAirDownloader.Classes
{
    /// <summary>
    /// Watches a card folder: the files in it when monitoring starts are the baseline, and every
    /// PollInterval seconds the files that have come since are copied through CopyWorker, so the
    /// filing, overwrite and trial rules are the download's own.
    /// </summary>
    public class MonitorWorker
    {
        private ManualResetEvent m_stop = new ManualResetEvent(false);
        private AutoResetEvent m_batchDone = new AutoResetEvent(false);
        private CopyWorker m_copyWorker = null;
        private FileMonitorStatusEventArgs m_status = new FileMonitorStatusEventArgs();

        private int m_filesBeforeBatch;
        private long m_bytesBeforeBatch;
        private int m_filesMoved;
        private int m_filesToMove;

        #region Events
        public event FileCopyingEventHandler FileCopying;
        public delegate void FileCopyingEventHandler(FileCopyingEventArgs args);

        public event FileMonitoredEventHandler FileMonitored;
        public delegate void FileMonitoredEventHandler(FileMonitorStatusEventArgs args);

        private void RaiseFileMonitoredEvent()
        {
            if (FileMonitored != null)
            {
                FileMonitored(m_status);
            }
        }
        #endregion Events

        public bool IsMonitoring { get; private set; }

        /// <summary>
        /// Runs on the calling thread until Stop is called or the trial limit is reached, then
        /// raises FileMonitored with IsMonitoring false.
        /// </summary>
        public void Start(MonitorSettings settings)
        {
            IsMonitoring = true;

            CopySettings copySettings = new CopySettings();
            copySettings.DestinationFolder = settings.DestinationFolder;
            copySettings.FilingMode = settings.FilingMode;

            m_copyWorker = new CopyWorker();
            m_copyWorker.FileCopying += copier_FileCopying;
            m_copyWorker.FileCopied += copier_FileCopied;

            var known = new HashSet<FlashAirItem>(FlashAirWebReader.GetItems(settings.MonitorPath), new FlashAirComparer());

            while (!GlobalCache.Instance.TrialLimitReached && !m_stop.WaitOne(settings.PollInterval * 1000))
            {
                List<FlashAirItem> newFiles = FlashAirWebReader.GetItems(settings.MonitorPath)
                    .Where(item => !item.IsFolder && known.Add(item)).ToList();

                if (newFiles.Count > 0)
                {
                    m_filesBeforeBatch = m_status.FilesCopied;
                    m_bytesBeforeBatch = m_status.TotalBytes;
                    m_copyWorker.Execute(newFiles, copySettings);
                    WaitHandle.WaitAny(new WaitHandle[] { m_batchDone, m_stop });
                }
            }

            IsMonitoring = false;
            RaiseFileMonitoredEvent();
        }

        public void Stop()
        {
            m_stop.Set();
            if (m_copyWorker != null)
            {
                m_copyWorker.Cancel();
            }
        }

        private void copier_FileCopying(FileCopyingEventArgs args)
        {
            args.FilesMoved = m_filesMoved;
            args.FilesToMove = m_filesToMove;
            if (FileCopying != null)
            {
                FileCopying(args);
            }
        }

        private void copier_FileCopied(FileCopiedEventArgs args)
        {
            if (args.Downloaded)
            {
                m_filesMoved++;
                m_status.FilesCopied = m_filesBeforeBatch + args.FileCount;
                m_status.TotalBytes = m_bytesBeforeBatch + args.CurrentBytes;
                RaiseFileMonitoredEvent();
            }
            else
            {
                // the first event of a batch: how many files are queued
                m_filesMoved = 0;
                m_filesToMove = args.TotalFiles;
            }

            // every queued file is done (card files have a size, so a batch with files has bytes)
            if (args.CurrentBytes >= args.TotalBytes)
            {
                m_batchDone.Set();
            }
        }
    }
}
