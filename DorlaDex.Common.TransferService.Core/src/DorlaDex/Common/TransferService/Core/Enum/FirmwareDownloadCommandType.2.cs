namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Device-originated codes are in the 1100s and server-originated codes in the 1000s. The
    /// version ack is 1002 + 10.
    /// </summary>
    public enum FirmwareDownloadCommandType : ushort
    {
        InitDownload = 1000,                        //Device init firmware download
        Acknowledge = 1100,                         //Device acknowledge response from firmware download server
        RequestChunk = 1101,                        //Device request for file data chunk
        SendChunk = 1001,                           //Device send firmware chunk from server
        GetVersion = 1002,                          //Get firmware version from device
        GetVersionAck = 1012,                       //Get device firmware version ack
    }
}
