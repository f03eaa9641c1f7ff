using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Tests.Shared;

namespace Oracle.Bridge.Tests
{
    /// <summary>
    /// Starts the EFT-Client stand-in in this process, and builds the bridge the way Program.Main
    /// does, in console mode on 127.0.0.1 with its files in a folder of its own.
    /// </summary>
    internal static class BridgeHost
    {
        internal const string BankDescription = "TEST BANK";

        internal static Task<int> StartEFTClientStandInAsync(decimal availableBalance) =>
            StandIn.StartAsync(EFTClientStandIn.Program.Main, availableBalance.ToString(CultureInfo.InvariantCulture), BankDescription);

        /// <summary>
        /// Later settings override the defaults given here.
        /// </summary>
        internal static IHostBuilder CreateBuilder(int eftClientPort, out string folder, params string[] settings)
        {
            folder = Directory.CreateTempSubdirectory("oracle-bridge-").FullName;
            var args = new List<string>
            {
                $"--urls=http://127.0.0.1:{StandIn.FreePort()}",
                $"--AppSettings:DatabasePath={Path.Combine(folder, "bridge.db")}",
                $"--AppSettings:CertificatePath={Path.Combine(folder, "sc.dat")}",
                $"--AppSettings:LicensePath={Path.Combine(folder, "bridge.lic")}",
                "--AppSettings:EFTClientAddress=127.0.0.1",
                $"--AppSettings:EFTClientPort={eftClientPort}",
                "--AppSettings:MonitoringIntervalSeconds=86400",
                "--AppSettings:UpdateLicensePreExpiry=false"
            };
            args.AddRange(settings.Select(s => "--" + s));
            args.Add("--console");
            return Program.CreateHostBuilder(args.ToArray());
        }
    }

    /// <summary>
    /// Registry values held in memory, where the Windows registry is not at hand.
    /// </summary>
    internal class MemoryRegistry : Util.IRegistryWrapper
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public T GetValue<T>(string name, T defaultValue) =>
            Values.TryGetValue(name, out var value) ? (T)value : defaultValue;

        public T GetValue<T>(string root, string name, T defaultValue) => GetValue(name, defaultValue);

        public bool SetValue<T>(string name, T value, out string errorStr)
        {
            Values[name] = value;
            errorStr = string.Empty;
            return true;
        }
    }
}
