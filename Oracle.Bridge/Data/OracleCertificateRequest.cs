/*
 * Wraps this object, serialized to JSON, in an EFT monitoring request with fixed codes and
 * monitoring type '1'.
 */
using LANTARIX.EFTClient.IPInterface;
using System.Reflection;
using EFTLogonTerminalApplication = LANTARIX.EFTClient.IPInterface.TerminalApplication;
using JS = System.Text.Json;

namespace Oracle.Bridge.Data;



public class OracleCertificateRequest
{
    public EFTMonitoringRequest ToEftLicenseRequest()
    {
        var data = JS.JsonSerializer.Serialize(this);

        return new EFTMonitoringRequest(null)
        {
            Data = data,
            ProductCode = "00",
            Merchant = "98",
            MonitoringType = '1',
            Application = EFTLogonTerminalApplication.Unknown,
            Version = Assembly.GetCallingAssembly().GetName().Version
        };
    }
}
