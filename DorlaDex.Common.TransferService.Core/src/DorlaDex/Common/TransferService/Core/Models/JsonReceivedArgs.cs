/*
 * Carries a JSON string and its command name from one device address.
 */
namespace DorlaDex.Common.TransferService.Core.Models;
public class JsonReceivedArgs
{
    public ulong DeviceAddress { get; set; }

    public string Json { get; set; }

    public string JsonCommand { get; set; }
}
