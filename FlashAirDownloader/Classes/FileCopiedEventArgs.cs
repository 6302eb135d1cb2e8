/*
 * Carries the running totals of one download batch: file and byte counts, which the worker changes
 * after each file, plus speed and time-left figures recomputed whenever CurrentBytes is assigned.
 * Start is fixed at construction and is the clock for the whole batch, including the per-file
 * progress events.
 */
using System;
using GalbeFen.Common;

namespace FlashAirDownloader.Classes
{
    public class FileCopiedEventArgs : EventArgs
    {
        private double m_currentBytes;
        private DateTime m_start;

        public DateTime Start
        {
            get { return m_start; }
        }

        public FileCopiedEventArgs(int totalFiles, long totalBytes)
        {
            this.TotalFiles = totalFiles;
            this.TotalBytes = totalBytes;
            this.m_start = DateTime.Now;
            this.Downloaded = false;
        }

        /// <summary>
        /// Average speed over the whole batch so far. For example, 10,000,000 bytes after 20 s
        /// gives 500,000 B/s, and with 30,000,000 bytes left the ETA is 60 s, truncated to whole
        /// seconds.
        /// </summary>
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

        public bool Downloaded { get; set; }

        public string File { get; set; }

        public int FileCount { get; set; }

        public int TotalFiles { get; private set; }

        public int SkippedFiles { get; set; }

        public long TotalBytes { get; private set; }

        /// <summary>
        /// With nothing copied yet, finished means every file was skipped; once any file is copied,
        /// finished means FileCount equals TotalFiles.
        /// </summary>
        public bool IsFinished
        {
            get 
            {
                bool isDone = false;
                if (this.FileCount == 0)
                {
                    isDone = (this.TotalFiles == this.SkippedFiles);
                }
                else
                {
                    isDone = (this.TotalFiles == this.FileCount);
                }
                
                return isDone; 
            }
        }

        /// <summary>
        /// Stored as a double for the speed math but read as whole bytes. Every set refreshes
        /// BytesPerSecond, Speed, ETA and EtaDisplay, which stay unset until the first assignment.
        /// </summary>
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
        
        /// <summary>
        /// A ratio from 0 to 1, not a percentage; 0 when there are no files.
        /// </summary>
        public double FilePercentage
        {
            get 
            { 
                double retval = 0;
                if (TotalFiles > 0)
                {
                    retval = FileCount / (TotalFiles * 1.0);
                }
                return retval; 
            }
        }

        public double BytePercentage
        {
            get 
            {
                double retval = 0;
                if (TotalBytes > 0)
                {
                    retval = CurrentBytes / (TotalBytes * 1.0);
                }
                return retval; 
            }
        }

        public double BytesPerSecond { get; private set; }

        public string Speed { get; private set; }

        public TimeSpan ETA { get; private set;}

        public string EtaDisplay { get; private set; }
    }
}
