/*
 * Line header kinds; TypeDescriptor conversions go through LineHeaderTypeConverter.
 */
using System.ComponentModel;


namespace LANTARIX.EFTServer
{
    [TypeConverter(typeof(LineHeaderTypeConverter))]
    public enum LineHeaderType : int
    {
        None = 0,          // Like X25
        TPDU = 1,
        CNP = 2
    }
}
