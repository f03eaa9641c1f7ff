/*
 * Interface states whose int values are character codes, so each state maps to one character: for
 * example, Connecting is 49 ('1') and Busy is 65 ('A').
 */
namespace LANTARIX.EFTServer
{
    public enum InterfaceStatus : int
    {
        Connecting = '1',
        Connected = '2',
        Dialing = '3',
        DialError = '4',
        PortError = '5',
        NoDialTone = '6',
        NoCarrier = '7',
        Idle = '8',
        WrongNumber = '9',
        Busy = 'A',
        Removing = 'B',
        Error = 'C',
        Disconnecting = 'D',
        Stopped = 'E',
        Ready = 'F',
        SigningOn = 'G',
        SignonWait = 'H',
        Starting = 'I',
        CnpError = 'J',
        CarrierLoss = 'K',
        HdlcFail = 'L',
        NoAnswer = 'M',
        ComPortError = 'N'
    };
}
