/*
 * Holds where and how a download is filed and copied. The constructor loads the destination,
 * filing mode and copy mode from AppSettings, callers change the properties, and Save writes them
 * back. Save reports success as true, or as false with the exception's message.
 */
namespace FlashAirDownloader.Classes
{
    public class CopySettings
    {
        public CopySettings()
        {
            DestinationFolder = AppSettings.CopyDestination;
            FilingMode = AppSettings.FilingMode;
            CopyMode = AppSettings.CopyMode;
        }

        public bool Save(out string error)
        {
            bool retVal = false;
            error = string.Empty;

            // The three values are written one after another with no rollback, so if a later one
            // throws, the earlier ones stay written.
            try
            {
                AppSettings.CopyDestination = this.DestinationFolder;
                AppSettings.FilingMode = this.FilingMode;
                AppSettings.CopyMode = this.CopyMode;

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

        public TCopyMode CopyMode { get; set; }

        /// <summary>
        /// Only emptiness is checked: a path that does not exist still counts as valid.
        /// </summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(this.DestinationFolder); }
        }
    }
}
