/*
 * Line states numbered 0 to 4; TypeDescriptor conversions use LineStatusConverter.
 */
using System.ComponentModel;


namespace LANTARIX.EFTServer
{
    [TypeConverter(typeof(LineStatusConverter))]
    public enum LineStatus : int
    {
        Connected = 0,
        Starting,
        Idle,
        Ready,
        Disconnecting
    };
}
