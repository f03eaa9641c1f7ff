/*
 * Decrypts a Base64 AES payload with a caller-supplied IV and session key, then parses the UTF-8
 * plaintext as JSON into a LicenseResponseInfo; null Data yields null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Oracle.Bridge.Data;

public class EncryptedLicenseResponseInfo
{
    public string? Data { get; set; }

    public LicenseResponseInfo? Decrypt(byte[] iv, byte[] sessionKey)
    {
        if (Data == null)
            return null;

        using var aes = Aes.Create();
        aes.IV = iv;
        aes.Key = sessionKey;

        using var msDecrypt = new MemoryStream();
        using var csDecrypt = new CryptoStream(msDecrypt, aes.CreateDecryptor(), CryptoStreamMode.Write);

        var bytes = Convert.FromBase64String(Data);
        csDecrypt.Write(bytes, 0, bytes.Length);
        // Closing flushes the final padded block into msDecrypt; reading the stream earlier would
        // lose the last bytes.
        csDecrypt.Close();

        var plaintext = Encoding.UTF8.GetString(msDecrypt.ToArray());
        var deserialized = JsonSerializer.Deserialize<LicenseResponseInfo>(plaintext);
        return deserialized;

    }
}
