/*
 * Describes progress within one file download, optionally with batch-wide figures. The per-file
 * percentage comes from the file's own byte counts. Speed and ETA are computed against the batch
 * start time and total bytes, and only when a start time is given.
 */
using System;
using GalbeFen.Common;

namespace FlashAirDownloader.Classes
{
    public class FileCopyingEventArgs : EventArgs
    {
        private double m_currentBytes;
        private DateTime m_start;

        /// <summary>
        /// Without a batch start, CurrentBytes is never assigned, so TotalBytes stays 0 and Speed,
        /// ETA and EtaDisplay stay unset.
        /// </summary>
        public FileCopyingEventArgs(string file, long fileBytesCopied, long fileTotalBytes)
            : this(file, fileBytesCopied, fileTotalBytes, null, 0, 0)
        {
        }
        
        public FileCopyingEventArgs(string file, long fileBytesCopied, long fileTotalBytes, DateTime? start, long currentBytes, long totalBytes)
        {
            this.File = file;

            if (start != null)
            {
                this.m_start = start.Value;
                this.TotalBytes = totalBytes;
                // Batch bytes so far are the bytes of files already finished plus this file's
                // received bytes. The assignment runs SetupSpeed, so m_start and TotalBytes must
                // be set first, as they are above.
                this.CurrentBytes = currentBytes + fileBytesCopied;
            }

            this.FileBytesCopied = fileBytesCopied;
            this.FileTotalBytes = fileTotalBytes;
            
            // Scaled from 0 to 100, so 512 of 2048 bytes gives 25. An unknown or zero file size
            // gives 0.
            if (fileTotalBytes > 0)
            {
                this.Percentage = ((double)fileBytesCopied / fileTotalBytes) * 100d;
            }
            else
            {
                this.Percentage = 0;
            }
        }

        private void SetupSpeed()
        {
            TimeSpan elapsed = DateTime.Now - m_start;
            this.BytesPerSecond = this.CurrentBytes / elapsed.TotalSeconds;
            this.Speed = string.Format("{0}/s", FileUtil.GetFormattedFileSize(this.BytesPerSecond, 1));

            long remainingBytes = this.TotalBytes - this.CurrentBytes;
            // with nothing copied yet there is no speed to tell the time left from
            double seconds = this.BytesPerSecond > 0 ? remainingBytes / this.BytesPerSecond : 0;
            this.ETA = new TimeSpan(0, 0, (int)seconds);
            this.EtaDisplay = TimeUtil.ToString(this.ETA, true);        
        }

        public long CurrentBytes
        {
            get
            {
                return (long)m_currentBytes;
            }

            set
            {
                m_currentBytes = value;
                SetupSpeed();
            }
        }

        public long TotalBytes { get; private set; }

        public string File { get; private set; }

        public long FileBytesCopied { get; private set; }

        public long FileTotalBytes { get; private set; }

        public double Percentage { get; private set; }

        public double BytesPerSecond { get; private set; }

        public string Speed { get; private set; }

        public TimeSpan ETA { get; private set; }

        public string EtaDisplay { get; private set; }

        /// <summary>
        /// Neither constructor sets this or FilesToMove.
        /// </summary>
        public int FilesMoved { get; set; }

        public int FilesToMove { get; set; }
    }
}
