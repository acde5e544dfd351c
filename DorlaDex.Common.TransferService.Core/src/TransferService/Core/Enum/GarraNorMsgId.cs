namespace TransferService.Core.Enum
{
    /// <summary>
    /// Message ids the card sends on the discovery endpoint.
    /// </summary>
    public enum GarraNorDiscoveryMsgId
    {
        GetDiscoveryEndpointAck = 1010,
        GetDiscoveryEndpointVersionAck = 1011
    }

    /// <summary>
    /// Message ids the card sends on the demo endpoint; a Response id is the card's own request,
    /// which the host acknowledges.
    /// </summary>
    public enum GarraNorDemoMsgId
    {
        GetTransactionStateAck = 3010,
        GetDemoPinAck = 3011,
        GetDemoPinResponse = 3101,
        TapAndPinDemoAck = 3012,
        TapAndPinDemoResponse = 3102,
        CancelDemoTransactionStateAck = 3910
    }

    /// <summary>
    /// Message ids the card sends on the BRIRETO endpoint; a Request id is the card's own request
    /// (its response to a host request), which the host acknowledges.
    /// </summary>
    public enum GarraNorBRIRETOMsgId
    {
        GetTransactionStateAck = 4010,
        ActivationAck = 4011,
        ActivationRequest = 4101,
        GetWindowsCredentialsAck = 4012,
        GetWindowsCredentialsRequest = 4102,
        ChangePINAck = 4013,
        ChangePINRequest = 4103,
        GetOfflineWindowsCredentialsAck = 4014,
        GetOfflineWindowsCredentialsRequest = 4104,
        GetOAuth2CredentialsAck = 4015,
        GetOAuth2CredentialsRequest = 4105,
        SetTimeAck = 4016,
        GetPublicKeyAck = 4017,
        SetWindowsCredentialsAck = 4018,
        SetWindowsCredentialsResponse = 4108,
        SetIdleOffTimeAck = 4019,
        CardPurchaseTransactionAck = 4020,
        CardPurchaseTransactionRequest = 4110,
        CancelTransactionAck = 4910,
        CMListCredentialsAck = 5010,
        CMListCredentialsRequest = 5100,
        CMGetCredentialAck = 5011,
        CMGetCredentialRequest = 5101,
        CMNewCredentialAck = 5012,
        CMNewCredentialRequest = 5102,
        CMSetCredentialAck = 5013,
        CMSetCredentialRequest = 5103,
        CMDelCredentialAck = 5014,
        CMDelCredentialRequest = 5104
    }

    /// <summary>
    /// Message ids the card sends on the keyboard endpoint.
    /// </summary>
    public enum GarraNorKeyboardMsgId
    {
        KeyPressAck = 15011,
        RequestScreenAck = 15012,
        RequestPowerDetailsAck = 15013,
        RequestDeviceDetailsAck = 15014
    }
}
