using System.Configuration;

namespace Telbeno.Lmo.Helper
{
    /// <summary>
    /// Reads the settings of the application's configuration file.
    /// </summary>
    public class TelbenoConfiguration
    {
        private static TelbenoConfiguration _telbenoConfigurationInstance;

        /// <summary>
        /// Gets the configuration, creating it on first use.
        /// </summary>
        public static TelbenoConfiguration TelbenoConfigurationInstance
        {
            get
            {
                if (_telbenoConfigurationInstance == null)
                {
                    _telbenoConfigurationInstance = new TelbenoConfiguration();
                }
                return _telbenoConfigurationInstance;
            }
        }

        /// <summary>
        /// Gets the value of a setting in the configuration file's appSettings.
        /// </summary>
        /// <param name="key">The setting's key.</param>
        /// <returns>The setting's value, or null when the key is missing.</returns>
        public string GetSingleValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
