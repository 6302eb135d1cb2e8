// Stand-in for the licence check: the key scheme is not among the program's files, so this
// refuses every licence and the trial limit stays in force. Compiled into FlashAirDownloader.
namespace FlashAirDownloader.Classes
{
    public static class Licensing
    {
        /// <summary>
        /// Always false: no licence is accepted. Never throws.
        /// </summary>
        public static bool IsValid()
        {
            return false;
        }

        /// <summary>
        /// The status text shown in the main window and the License dialog.
        /// </summary>
        public static string GetLicenseMessage(bool licensed)
        {
            return licensed ? string.Format("Licensed to {0}", AppSettings.LicenseName) : "Trial version";
        }
    }
}
