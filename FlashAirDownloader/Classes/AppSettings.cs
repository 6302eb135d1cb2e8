/*
 * Keeps the user's options in a store reached through Helpers.GetRegValue and
 * Helpers.WriteRegValue, with every value filed under Constants.COMPANY_NAME and a per-setting
 * name. The three enum properties store their value as an int and cast it back when read. The
 * other properties go through SetSetting and the generic GetSetting. Every read and write catches
 * its own exceptions and shows the message in a message box. A failed read then returns the
 * property's default, so callers never see an exception. FlashAirUrl, TimeOut and Version can only
 * be read here.
 */
using System;
using System.Reflection;
using GalbeFen;
using System.Windows;

namespace FlashAirDownloader.Classes
{
    public class AppSettings
    {

        /// <summary>
        /// Stored as the enum's int value: None 0, Year 1, YearMonth 2, YearMonthDay 3.
        /// </summary>
        public static TFilingMode FilingMode
        {
            set
            {
                try
                {
                    Helpers.WriteRegValue(Constants.COMPANY_NAME, Constants.FILING_MODE, (int)value);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            get
            {
                // Starting at 0 means a missing or unreadable value comes back as None.
                int ans = 0;
                try
                {
                    object setting = Helpers.GetRegValue(Constants.COMPANY_NAME, Constants.FILING_MODE);
                    if (setting != null)
                        ans = Convert.ToInt32(setting);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                // The cast does not check the range, so a stored 7 comes back as an undefined
                // TFilingMode rather than failing.
                return (TFilingMode)ans;
            }
        }

        public static TCopyMode CopyMode
        {
            set
            {
                try
                {
                    Helpers.WriteRegValue(Constants.COMPANY_NAME, Constants.COPY_MODE, (int)value);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            get
            {
                // A missing or unreadable value gives 0, which is OverwriteAlways.
                int ans = 0;
                try
                {
                    object setting = Helpers.GetRegValue(Constants.COMPANY_NAME, Constants.COPY_MODE);
                    if (setting != null)
                        ans = Convert.ToInt32(setting);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                return (TCopyMode)ans;
            }
        }

        /// <summary>
        /// MainWindow.SetupWindowSize reads this value, and only Regular (0) and Large (1) change
        /// the window size there.
        /// </summary>
        public static TSizeMode SizeMode
        {
            set
            {
                try
                {
                    Helpers.WriteRegValue(Constants.COMPANY_NAME, Constants.SIZE_MODE, (int)value);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            get
            {
                // Missing gives 0, which is Regular. A stored non-number such as "x" makes
                // Convert.ToInt32 throw; the message is shown and 0 is returned.
                int ans = 0;
                try
                {
                    object setting = Helpers.GetRegValue(Constants.COMPANY_NAME, Constants.SIZE_MODE);
                    if(setting != null)
                        ans = Convert.ToInt32(setting);
                }
                catch(Exception ex)
                { 
                    MessageBox.Show(ex.Message);
                }
                return (TSizeMode)ans;
            }
        }

        /// <summary>
        /// The card's address, without a trailing slash. A missing value gives the card's own
        /// address.
        /// </summary>
        public static string FlashAirUrl
        {
            get { return GetSetting(Constants.FLASHAIR_URL, "http://flashair"); }
        }

        /// <summary>
        /// Milliseconds to wait for the card's answer.
        /// </summary>
        public static int TimeOut
        {
            get { return GetSetting(Constants.TIME_OUT, 5000); }
        }

        public static string CopyDestination
        {
            set { SetSetting(Constants.COPY_DESTINATION, value); }
            get { return GetSetting(Constants.COPY_DESTINATION, string.Empty); }
        }

        /// <summary>
        /// Seconds between two reads of a monitored folder.
        /// </summary>
        public static int PollInterval
        {
            set { SetSetting(Constants.POLL_INTERVAL, value); }
            get { return GetSetting(Constants.POLL_INTERVAL, 5); }
        }

        public static string Version
        {
            // Comes from the executing assembly's four-part version number, not from the store.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public static string LicenseEmail
        {
            set { SetSetting(Constants.LICENSE_EMAIL, value); }
            get { return GetSetting(Constants.LICENSE_EMAIL, string.Empty); }
        }

        public static string LicenseName
        {
            set { SetSetting(Constants.LICENSE_NAME, value); }
            get { return GetSetting(Constants.LICENSE_NAME, string.Empty); }
        }

        public static string LicenseSerial
        {
            set { SetSetting(Constants.LICENSE_SERIAL, value); }
            get { return GetSetting(Constants.LICENSE_SERIAL, string.Empty); }
        }

        /// <summary>
        /// The value is handed over as an object, so ints such as PollInterval and strings keep
        /// their own type.
        /// </summary>
        private static void SetSetting(string name, object value)
        {
            try
            {
                Helpers.WriteRegValue(Constants.COMPANY_NAME, name, value);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A missing value, or one that can't be read as T, gives defaultValue.
        /// </summary>
        private static T GetSetting<T>(string name, T defaultValue)
        {
            // The default is set before the try, so both a missing value and a failed conversion
            // return it.
            T ans = defaultValue;
            try
            {
                object setting = Helpers.GetRegValue(Constants.COMPANY_NAME, name);
                // Convert.ChangeType turns a stored "8000" into the int 8000 for TimeOut. A stored
                // "abc" throws FormatException, which is caught here and leaves the default.
                if (setting != null)
                    ans = (T)Convert.ChangeType(setting, typeof(T));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return ans;
        }
    }

    public enum TFilingMode
    {
        None,
        Year,
        YearMonth,
        YearMonthDay
    }

    public enum TCopyMode
    {
        OverwriteAlways,
        OverwriteIfNewer,
        OverwriteIfDifferent
    }

    public enum TSizeMode
    {
        Regular,
        Large
    }
}
