using DeviceId;

namespace Oracle.Bridge.Data
{
    internal sealed partial class LicenseService
    {
        /// <summary>
        /// This machine's identity components. Their keys must differ from the registry entries
        /// that GetIdAsDictionary adds.
        /// </summary>
        internal static DeviceIdBuilder GetDeviceId()
        {
            return new DeviceIdBuilder()
                .AddMachineName()
                .AddOsVersion()
                .AddUserName();
        }
    }
}
