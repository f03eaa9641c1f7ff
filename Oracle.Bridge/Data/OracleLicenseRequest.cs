/*
 * Packages a request string with a session IV and key, then serializes both as JSON into an EFT
 * monitoring request of type '2'.
 */
using LANTARIX.EFTClient.IPInterface;
using System.Reflection;
using JS = System.Text.Json;
using JSSER = System.Text.Json.Serialization;
using EFTLogonTerminalApplication = LANTARIX.EFTClient.IPInterface.TerminalApplication;

namespace Oracle.Bridge.Data;

public class OracleLicenseRequest
{
    /// <summary>
    /// Starts with an empty RequestInfo and a default SessionInfo, so neither property is null.
    /// </summary>
    public OracleLicenseRequest()
        : this(string.Empty, new())
    { }

    public OracleLicenseRequest(string requestInfo, SessionInfo sessionInfo)
    {
        SessionInfo = sessionInfo;
        RequestInfo = requestInfo;
    }

    /// <summary>
    /// Wraps the IV and key in a new SessionInfo before chaining.
    /// </summary>
    public OracleLicenseRequest(string requestInfo, byte[] iv, byte[] key)
        : this(requestInfo, new SessionInfo(iv, key)) { }

    public SessionInfo SessionInfo { get; set; }

    public string RequestInfo { get; set; }

    public EFTMonitoringRequest ToEftLicenseRequest()
    {
        // Both public properties, SessionInfo and RequestInfo, go into this JSON string.
        var data = JS.JsonSerializer.Serialize(this);
        return new EFTMonitoringRequest(null)
        {
            Data = data,
            Application = EFTLogonTerminalApplication.Unknown,
            ProductCode = "00",
            Merchant = "98",
            MonitoringType = '2',
            Version = Assembly.GetCallingAssembly().GetName().Version
        };
    }
}
