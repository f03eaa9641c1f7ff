/*
 * Exception codes as int values, grouped in blocks of thousands: dial-up from 0, then Argent, X25,
 * TCP/IP, CLNP, EFTPOS server and SSL from 1000 to 6000.
 */
namespace LANTARIX.EFTServer
{
    public enum ExceptionType : int
    {
        // PK6 Types
        EXC_P66_CONNECT = 0,
        EXC_P66_NO_DIAL_TONE,
        EXC_P66_NO_ANSWER,
        EXC_P66_MODEM_OFFLINE,
        EXC_P66_BUSY,
        EXC_P66_NO_CARRIER,
        EXC_P66_LOCKUP,
        EXC_P66_NAC_SIGNON_FAIL,
        EXC_P66_PORT_ERROR,
        /// <summary>
        /// Implicit numbering runs on from 0, so this member is 9.
        /// </summary>
        EXC_P66_COM_PORT_FAIL,
    
        // Argent exceptions
        EXC_ARGENT_CONNECT = 1000,
        /// <summary>
        /// Argent codes are explicit and sparse, so 1001 to 1004 and 1006 have no member.
        /// </summary>
        EXC_ARGENT_NO_CARRIER = 1005,
        EXC_ARGENT_NAC_SIGNON_FAIL = 1007,
        EXC_ARGENT_COM_PORT_FAIL = 1008,
        EXC_ARGENT_COMM_PROBLEM = 1009,
        EXC_ARGENT_CLNP_ERROR = 1010,
    
        // X25 exceptions
        EXC_X25_CONNECT = 2000,
        EXC_X25_READ_ERROR,
        EXC_X25_LOOKATONE_FAIL,
        EXC_X25_WRITE_ERROR,
        EXC_X25_MAKECALL_FAIL,
    
        // TCPIP exceptions
        EXC_TCP_CONNECT = 3000,
        EXC_TCP_LINK_CLOSE,
        EXC_TCP_INTERFACE_CHANGE,
    
        // CLNP exceptions
        EXC_CLNP_SEG_LENGTH_ERR = 4001,
        /// <summary>
        /// Follows 4001, so it is 4002; no member takes 4000.
        /// </summary>
        EXC_CLNP_SRC_INVALID,
    
        // EFTPOS Server exceptions
        EXC_EFTSRV_START = 5000,
        EXC_CLIENT_COUNT_TO_ZERO,
        EXC_EFTSRV_REBOOT_LISTEN,
        EXC_EFTSRV_REBOOT_CLIENT_ZERO,
        EXC_EFTSRV_UPLINK_TIMEOUT,
        EXC_EFTSRV_CLIENT_TIMEOUT,
        EXC_EFTSRV_LINE_TX_EXCEED_RX_FAIL,
        EXC_EFTSRV_RX_AS2805_DISCARD,
        EXC_EFTSRV_NO_CLIENTS_CONNECTED_DISCARD,
        EXC_EFTSRV_NO_CLIENTS_FOUND_DISCARD,
        /// <summary>
        /// The explicit 5010 equals the next implicit value after 5009, so it leaves no gap.
        /// </summary>
        EXC_EFTSRV_HEARTBEAT = 5010,

        // SSL exceptions
        EXC_SSL_CONNECT = 6000,
        EXC_SSL_SESSION_CLOSE  
    }
}
