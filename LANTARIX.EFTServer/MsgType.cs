namespace LANTARIX.EFTServer
{
    /// <summary>
    /// Values are character codes, and request and response codes are not paired by any arithmetic
    /// rule.
    /// </summary>
    public enum MsgType : int       // NETWORKMSG.MsgType
    {
        LinkManagementRequest = '1',    // Link Management
        LinkManagementResponse = '5',
        DataRequestResponse = '2',          // Data Request
        HelloRequest = '6',             // Polling message
        HelloResponse = '7',

        ConnectRequest = '8',
        ConnectResponse = '9',

        /// <summary>
        /// One code is used for both the statistics request and its response.
        /// </summary>
        StatsRequestResponse = 'H'     // Internal to PCServer from ELMManager 
    }
}
