namespace Oracle.Bridge.Data;

/// <summary>
/// The AES session of a licence request: its IV, and its key encrypted for the server.
/// </summary>
public class SessionInfo
{
    public SessionInfo()
    {
    }

    public SessionInfo(byte[] iv, byte[] key)
    {
        IV = iv;
        Key = key;
    }

    public byte[] IV { get; set; }

    public byte[] Key { get; set; }
}
