namespace FlashAirDownloader.Classes
{
    /// <summary>
    /// The registry key (HKEY_CURRENT_USER\Software\GalbeFen) and the names of the values that
    /// AppSettings keeps there.
    /// </summary>
    public static class Constants
    {
        public const string COMPANY_NAME = "GalbeFen";

        public const string FILING_MODE = "FilingMode";
        public const string COPY_MODE = "CopyMode";
        public const string SIZE_MODE = "SizeMode";
        public const string FLASHAIR_URL = "FlashAirUrl";
        public const string TIME_OUT = "TimeOut";
        public const string COPY_DESTINATION = "CopyDestination";
        public const string POLL_INTERVAL = "PollInterval";
        public const string LICENSE_EMAIL = "LicenseEmail";
        public const string LICENSE_NAME = "LicenseName";
        public const string LICENSE_SERIAL = "LicenseSerial";
    }
}
