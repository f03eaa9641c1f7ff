/*
 * Converts between text and EFTServerMessage objects in both directions.
 */
namespace LANTARIX.EFTServer
{
    public interface IMessageParser
    {
        EFTServerMessage StringToEFTServerMessage(string msg);

        string EFTServerMessageToString(EFTServerMessage eftRequest);
    }
}
