namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// This selects which GATT service a command is written to in IDevice.SendCommand. The default
    /// value, 0, is Lantario.
    /// </summary>
    public enum GattServiceEndpointType
    {
        Lantario = 0,
        Fido = 1
    }
}
