/*
 * Builds a license request holding caller identity fields, a fresh 32-byte random nonce and its
 * UTC creation time; JsonInclude lets System.Text.Json write and read the private-set properties.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace Oracle.Bridge.Data;

public class LicenseRequestInfo
{
    private const int NonceSize = 32;

    private static readonly RandomNumberGenerator RandomNumberGenerator =
        RandomNumberGenerator.Create();

    public LicenseRequestInfo()
    {
        RequestGeneratedUtc = DateTime.UtcNow;
        Nonce = new byte[NonceSize];
        // GetNonZeroBytes fills every byte with a value from 1 to 255.
        RandomNumberGenerator.GetNonZeroBytes(Nonce);
    }

    public LicenseRequestInfo(Dictionary<string, string> identityInfo) : this()
    {
        IdentInfo = identityInfo;
    }

    [JsonInclude] public Dictionary<string, string> IdentInfo { get; private set; }

    [JsonInclude] public byte[] Nonce { get; private set; }

    [JsonInclude] public DateTime RequestGeneratedUtc { get; private set; }
}
