namespace Oracle.Bridge
{
    /// <summary>
    /// What an EFT-Client connection is requested for.
    /// </summary>
    public enum ClientPurpose
    {
        Unspecified,
        Transaction,
        Monitoring,
        Licensing
    }
}
