using System;
using GalbeFen;
using System.Windows;

namespace FlashAirDownloader.Classes
{
    /// <summary>
    /// Each setting is kept as an int registry value under the company name key. The getters read
    /// the registry on every access.
    /// </summary>
    public class AppSettings
    {

        public static TFilingMode FilingMode
        {
            set
            {
                // A failed write is reported in a message box and the value is not saved.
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
                // A missing value reads as 0, the first member of the enum. Read errors are shown
                // and also fall back to 0.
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
                // The cast does not check range, so a stored number with no matching member comes
                // back as an unnamed value.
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
    }

    /// <summary>
    /// Members are stored by position, so reordering or inserting members changes what saved values
    /// mean.
    /// </summary>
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
