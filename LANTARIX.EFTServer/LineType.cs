/*
 * Interface types numbered in declared order from TCPIP as 0 to Unknown as 10; TypeDescriptor
 * conversions use LinkTypeEnumConverter.
 */
using System.ComponentModel;


namespace LANTARIX.EFTServer
{
    [TypeConverter(typeof(LinkTypeEnumConverter))]
    public enum LineType : int
    {
        // These are the interface types
        TCPIP = 0,    
        P66Dialup,
        Argent,
        P66Leased,
        TCPIPSSL,
        X25,
        HayesAsync,
        LAPB,
        IntralinkDialup,
        HostEm,                // Remote systems
        Unknown
    };
}
