/*
 * Link states valued as the character codes of '0' to '5', which are 48 to 53; conversions use
 * LinkStatusConverter.
 */
using System.ComponentModel;


namespace LANTARIX.EFTServer
{
    [TypeConverter(typeof(LinkStatusConverter))]
    public enum LinkStatus : int
    {
        Unassigned = '0',
        Connecting = '1',
        Connected = '2',
        Error = '3',
        Idle = '4',
        Ready = '5'
    }
}
