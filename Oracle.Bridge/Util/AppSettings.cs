using System;
using System.IO;

namespace Oracle.Bridge.Util
{
    /// <summary>
    /// Specified the settings required for the Bridge to run correctly.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Default folder in which the store and log files will be saved to, if the paths are not specified in the configuration file.
        /// </summary>
        internal const string DefaultBridgeFileDir = @"%PROGRAMDATA%\Linkly\FenlaVia\";

        /// <summary>
        /// Defaults apply only when configuration omits a value; values that are set go through the
        /// clamping setters below.
        /// </summary>
        private int _monitoringIntervalSeconds = 300;
        private int _monitoringMaxBatchSize = 100;
        private int _updateLicenseBeforeExpiryMinutes = 1440;
        private int _updateLicenseIntervalMinutes = 20;

        internal const int MaxMonitoringIntervalSeconds = 86400;
        internal const int MaxMonitoringMaxBatchSize = 1000;
        internal const int MinUpdateLicenseIntervalMinutes = 10;

        /// <summary>
        /// Environment variables are expanded when the field is set, so a default of %PROGRAMDATA%
        /// becomes an absolute path.
        /// </summary>
        private string _databasePath = Environment.ExpandEnvironmentVariables(Path.Join(DefaultBridgeFileDir, "bridge.db"));

        /// <summary>
        /// Defines the path to the SQLite database. This file holds transaction information, logging and other persistent data. 
        /// </summary>
        public string DatabasePath
        {
            get { return _databasePath; }
            // A null value becomes an empty path rather than null.
            set => _databasePath = Environment.ExpandEnvironmentVariables(value ?? string.Empty);
        }

        /// <summary>
        /// Delay in seconds between checking for transactions to monitor
        /// </summary>
        /// <value>
        /// Defaults to 300 seconds (5 minutes) if not specified. Limited to between 1 and 86400 seconds.
        /// </value>
        public int MonitoringIntervalSeconds
        {
            get { return _monitoringIntervalSeconds; }
            // Clamped to 1..86400, so a value of 0 becomes 1 second and 100000 becomes 86400.
            set => _monitoringIntervalSeconds = Math.Clamp(
                value,
                1, MaxMonitoringIntervalSeconds);
        }

        /// <summary>
        /// How many transactions will be updated between delays.
        /// </summary>
        /// <value>
        /// Defaults to 100 of not specified. Limited to between 1 and 1000.
        /// </value>
        public int MonitoringMaxBatchSize
        {
            get { return _monitoringMaxBatchSize; }
            // Clamped to 1..1000, so a batch size of 0 still processes one transaction.
            set => _monitoringMaxBatchSize = Math.Clamp(
                value,
                1,
                MaxMonitoringMaxBatchSize);
        }

        /// <summary>
        /// IP Address of the EFTClient instance.
        /// </summary>
        public string EFTClientAddress { get; set; }

        /// <summary>
        /// The localhost port number that the EFTClient instance is accepting TCP/IP connections on.
        /// </summary>
        public int EFTClientPort { get; set; }

        /// <summary>
        /// Set to true to operate in Cloud mode, or false to operate in Client/Server mode
        /// </summary>
        /// <value>
        /// Default is false.
        /// </value>
        public bool EFTClientCloudMode { get; set; }

        /// <summary>
        /// Path to the stored certificate for bridge-EFTClient authentication
        /// </summary>
        /// <value>
        /// Defaults to `%PROGRAMDATA%\Linkly\FenlaVia\sc.dat`.
        /// </value>
        public string CertificatePath
        {
            get { return _certificatePath; }
            set => _certificatePath = Environment.ExpandEnvironmentVariables(value ?? string.Empty);
        }

        private string _certificatePath = Environment.ExpandEnvironmentVariables(Path.Join(DefaultBridgeFileDir, "sc.dat"));

        /// <summary>
        /// Path to the Bridge license file
        /// </summary>
        /// <value>
        /// Defaults to `%PROGRAMDATA%\Linkly\FenlaVia\bridge.lic`.
        /// </value>
        public string LicensePath
        {
            get { return _licensePath; }
            set => _licensePath = Environment.ExpandEnvironmentVariables(value ?? string.Empty);
        }

        private string _licensePath = Environment.ExpandEnvironmentVariables(Path.Join(DefaultBridgeFileDir, "bridge.lic"));

        /// <summary>
        /// If set to true, void transactions will be reversed as refund transactions. If set to false, void transactions will be treated as purchase reversals (default behaviour)
        /// </summary>
        /// <value>
        /// Default is false.
        /// </value>
        public bool TreatVoidAsRefund { get; set; }

        /// <summary>
        /// Indicates whether to pursue license updates before the expiry of the current license
        /// </summary>
        /// <value>
        /// Default is true.
        /// </value>
        public bool UpdateLicensePreExpiry { get; set; } = true;

        /// <summary>
        /// Indicates how many minutes in advance of license expiry to update the license
        /// </summary>
        /// <value>
        /// Default is 1440.
        /// </value>
        public int UpdateLicenseBeforeExpiryMinutes
        {
            get { return _updateLicenseBeforeExpiryMinutes; }
            // Negative values become 0, meaning renew only at expiry.
            set => _updateLicenseBeforeExpiryMinutes = Math.Max(value, 0);
        }


        /// <summary>
        /// Indicates how often to check whether license renewal attempts are needed
        /// </summary>
        /// <value>
        /// Default is 20 minutes. Minimum is 10 minutes.
        /// </value>
        public int UpdateLicenseIntervalMinutes
        {
            get { return _updateLicenseIntervalMinutes; }
            // Values below 10 are raised to 10, so a setting of 5 gives a 10-minute timer period.
            set => _updateLicenseIntervalMinutes = Math.Max(value, MinUpdateLicenseIntervalMinutes);
        }
    }

}
