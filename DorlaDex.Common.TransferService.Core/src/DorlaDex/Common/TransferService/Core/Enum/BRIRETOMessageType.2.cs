namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Requests are in the 7000s. The single Response, 7100, answers both Activation and
    /// Transaction.
    /// </summary>
    public enum BRIRETOMessageType : ushort
    {
        Activation = 7000,                          //Put device into BRIRETO activation mode
        Transaction = 7001,                         //Put device into BRIRETO transaction mode
        Response = 7100,                            //BRIRETO response
    }
}
