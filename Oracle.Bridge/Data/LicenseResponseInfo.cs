/*
 * The JSON shape of a decrypted license response: an optional token and a nonce.
 */
using System.Text.Json.Serialization;

namespace Oracle.Bridge.Data;

public class LicenseResponseInfo
{
    public string? Token { get; set; }

    [JsonInclude] public byte[] Nonce { get; private set; }
}
