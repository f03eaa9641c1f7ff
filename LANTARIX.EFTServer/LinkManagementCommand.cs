/*
 * Link management commands valued as the character codes of C, D and S.
 */
namespace LANTARIX.EFTServer
{
    public enum LinkManagementCommand : int
    {
        Connect = 'C',
        Disconnect = 'D',
        Status = 'S'
    }
}
