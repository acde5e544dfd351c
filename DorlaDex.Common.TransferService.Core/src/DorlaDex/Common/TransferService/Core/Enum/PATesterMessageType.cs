namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Each ack is its request plus 100 (1020 -&gt; 1120, 2000 -&gt; 2100).
    /// </summary>
    public enum PATesterMessageType : ushort
    {
        GetTamperStatus = 1020,                     //Get tamper status
        GetTamperStatusAck = 1120,                  //Get tamper status ack

        GetWifiDetails = 1025,                      //Get wifi details
        GetWifiDetailsAck = 1125,                   //Get wifi details ack        

        GetPowerDetails = 2000,                     //Get power test details
        GetPowerDetailsAck = 2100,                  //Get power test details ack

        GetUSBATestDetails = 2001,                  //Get Data Cable details
        GetUSBATestDetailsAck = 2101,               //Get Data Cable details ack

        SetFactoryReset = 2002,                     //Set factory reset
        SetFactoryResetAck = 2102,                  //Set factory reset ack
    }
}
