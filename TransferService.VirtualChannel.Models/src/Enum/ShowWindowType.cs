/*
 * Names four windows, numbered 0 to 3 with Main first.
 */
namespace TransferService.VirtualChannel.Models.Enum
{
    public enum ShowWindowType
    {
        Main = 0,
        About,
        CredentialManager,
        Settings
    }
}
