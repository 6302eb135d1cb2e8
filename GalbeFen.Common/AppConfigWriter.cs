using System;
using System.Configuration;
using System.Collections.Generic;


namespace GalbeFen.Common
{
    public static class AppConfigWriter
    {
        #region Constants

        private const string AppSettings = "appSettings";

        #endregion //Constants

        #region Methods

        /// <summary>
        /// Refreshes the ConfigurationManager cache.
        /// </summary>
        public static void Refresh()
        {
            ConfigurationManager.RefreshSection(AppSettings);
        }

        public static void SetValue(string key, int value)
        {
            SetValue(key, value.ToString());
        }

        /// <summary>
        /// Sets the given config setting
        /// </summary>
        /// <param name="key">key to set</param>
        /// <param name="value">value to set</param>
        public static void SetValue(string key, string value)
        {
            // Any failure to open or save is swallowed, so callers cannot tell whether the value
            // was written.
            try
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // Add on an existing key would join the old and new values with a comma, so the
                // key is removed first; removing a key that is not there does nothing.
                config.AppSettings.Settings.Remove(key);
                config.AppSettings.Settings.Add(key, value);

                //save and refresh
                config.Save(ConfigurationSaveMode.Modified);
                config = null;

                // Without this, ConfigurationManager keeps returning the value it cached before
                // the save.
                Refresh();
            }
            catch (Exception)
            {
                //ignore failures to write the config
            }
        }

        #endregion //Methods

        #region Properties

        /// <summary>
        /// Gets the given config setting
        /// </summary>
        /// <param name="key">key to get</param>
        /// <returns></returns>
        public static string GetStringSetting(string key)
        {
            return ConfigurationManager.AppSettings.Get(key);
        }

        /// <summary>
        /// Returns -1 when the key is missing or empty, but 0 when the text does not parse, because
        /// TryParse overwrites intVal.
        /// </summary>
        public static int GetIntSetting(string key)
        {
            string val = ConfigurationManager.AppSettings.Get(key);
            int intVal = -1;
            if (!string.IsNullOrEmpty(val))
            {

                int.TryParse(val, out intVal);
            }

            return intVal;
        }

        /// <summary>
        /// Looks up the config setting and tries to convert it to a boolean value.
        /// If it's not able to be converted, it returns false.
        /// </summary>
        /// <param name="key">key to get</param>
        /// <returns></returns>
        public static bool GetBoolSetting(string key)
        {
            string val = ConfigurationManager.AppSettings.Get(key);
            // Case is ignored, so "True" and "TRUE" both count.
            return (val != null && val.ToLower() == "true");
        }

        #endregion //Properties

    }
}
