/*
 * Plain event payload of counters for a folder-monitoring status report; the sender fills every
 * value, and the constructor sets nothing.
 */
using System;

namespace FlashAirDownloader.Classes
{
    public class FileMonitorStatusEventArgs : EventArgs
    {
        public FileMonitorStatusEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the files copied.
        /// </summary>
        public int FilesCopied { get; set; }

        public long TotalBytes { get; set; }

        public int FilesMoved { get; set; }

        public int FilesToMove { get; set; }
    }
}
