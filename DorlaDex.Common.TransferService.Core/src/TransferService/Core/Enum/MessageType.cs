namespace TransferService.Core.Enum
{
    /// <summary>
    /// Message type codes used by the wallet, tester and credential manager builders and
    /// handlers, each equal to the code of its own message type enum.
    /// </summary>
    public enum MessageType
    {
        UWCGetTamperStatus = 1020,
        UWCGetWifiDetails = 1025,
        UWCGetPowerDetails = 2000,
        UWCGetUSBDetails = 2001,
        UWCSetFactoryReset = 2002,
        CryptoCurrencyGetWalletAddress = 4002,
        CryptoCurrencyAddabilityCheck = 4004,
        CMListCredentialsResponse = 5100,
        CMGetCredentialResponse = 5101
    }
}
