/*
 * Editable copy of the folder-monitor settings. The constructor loads destination, filing mode and
 * poll interval from AppSettings, and Save writes those three back. MonitorPath comes from the
 * caller and is never saved.
 */
using GalbeFen.Common;

namespace FlashAirDownloader.Classes
{
    public class MonitorSettings
    {
        public MonitorSettings(string monitorPath)
        {
            DestinationFolder = AppSettings.CopyDestination;
            FilingMode = AppSettings.FilingMode;
            PollInterval = AppSettings.PollInterval;
            MonitorPath = monitorPath;
        }

        /// <summary>
        /// Reports failure through the return value and the exception message instead of throwing;
        /// settings assigned before the failing one stay assigned.
        /// </summary>
        public bool Save(out string error)
        {
            bool retVal = false;
            error = string.Empty;

            try
            {
                AppSettings.CopyDestination = this.DestinationFolder;
                AppSettings.PollInterval = this.PollInterval;
                AppSettings.FilingMode = this.FilingMode;

                retVal = true;
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
            }
            return retVal;
        }

        public string DestinationFolder { get; set; }

        public TFilingMode FilingMode { get; set; }

        public int PollInterval { get; set; }

        public string MonitorPath { get; private set; }

        /// <summary>
        /// Needs a non-empty destination and a poll interval above zero; the folder itself need not
        /// exist.
        /// </summary>
        public bool IsValid 
        {
            get 
            {
                bool retVal = true;

                retVal &= !string.IsNullOrEmpty(this.DestinationFolder);
                retVal &= this.PollInterval > 0;
                
                return retVal; 
            }
        }
    }
}
