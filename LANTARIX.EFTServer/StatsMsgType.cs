namespace LANTARIX.EFTServer
{
    /// <summary>
    /// Values are character codes; digits and letters are mixed, and letter case matters, since
    /// 'j', 'k' and 'l' differ from uppercase.
    /// </summary>
    public enum StatsMsgType : int
    {
        //Request
        General = '1',              // General Engine details
        GeneralExtended = 'j',      // Adds Host Id Stats and Aggregated Stats
        RouteList = '2',            // List routes
        RouteListExtended = 'Z',    // Each Route's Ip Port (needed by GUI) and Host Id Stats
        LinkList = '3',             // List of links each with summary details
        LineList = '4',
        LinkProperties = '5',       // List the properties one Link
        LineProperties = '6',
        ExceptionList = '7',        // List Exception types
        ExceptionCount = '8',       // Number of Exceptions of particular type
        HostIdStatsList = 'l',
        SetupTrace = 'k',           // List Setup
        ClientList = '0'            // List connected clients
    }
}
