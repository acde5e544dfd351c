/*
 * Message codes for the Serenity protocol, stored as ushort and grouped by range. The 1000s cover
 * discovery; the 4000s cover activation, credentials, time, keys, purchases and NFC tests; the
 * 5000s cover credential management; the 8000s cover logging; the 15000s cover key presses,
 * screen, power and device details. An acknowledgement is its request plus 10, a follow-up
 * response is the request plus 100, and that response's acknowledgement is the request plus 110,
 * so ChangePIN runs 4003, 4013, 4103, 4113.
 */
using System;

namespace TransferService.Core.Enum
{
    public enum SerenityMessageType : ushort
    {
        GetDiscoveryEndpoint = 1000,
        GetDiscoveryEndpointAck = 1010,

        GetDiscoveryEndpointVersion = 1001,
        GetDiscoveryEndpointVersionAck = 1011,

        GetTransactionState = 4000,
        GetTransactionStateAck = 4010,

        DeviceActivation = 4001,
        DeviceActivationAck = 4011,

        DeviceActivationResponse = 4101,
        DeviceActivationResponseAck = 4111,

        GetWindowsCredentials = 4002,
        GetWindowsCredentialsAck = 4012,

        GetWindowsCredentialsResponse = 4102,
        GetWindowsCredentialsResponseAck = 4112,

        ChangePIN = 4003,
        ChangePINAck = 4013,

        ChangePINResponse = 4103,
        ChangePINResponseAck = 4113,

        ChangePinAck = ChangePINAck,
        DeviceUpdateAck = DeviceActivationAck,
        DeviceUpdateResponse = DeviceActivationResponse,
        GetWindowsCredentialsWithSystemAlive = GetWindowsCredentialsResponse,

        GetOfflineWindowsCredentials = 4004,
        GetOfflineWindowsCredentialsAck = 4014,

        GetOfflineWindowsCredentialsResponse = 4104,
        GetOfflineWindowsCredentialsResponseAck = 4114,

        GetOAuth2Credentials = 4005,
        GetOAuth2CredentialsAck = 4015,

        GetOAuth2CredentialsResponse = 4105,
        GetOAuth2CredentialsResponseAck = 4115,

        /// <summary>
        /// Credential management uses the same offsets from a base of 5000: CMListCredentials runs
        /// 5000, 5010, 5100, 5110, and each later CM command adds one to all four codes.
        /// </summary>
        CMListCredentials = 5000,
        CMListCredentialsAck = 5010,

        CMListCredentialsResponse = 5100,
        CMListCredentialsResponseAck = 5110,

        CMGetCredential = 5001,
        CMGetCredentialAck = 5011,

        CMGetCredentialResponse = 5101,
        CMGetCredentialResponseAck = 5111,

        CMNewCredential = 5002,
        CMNewCredentialAck = 5012,

        CMNewCredentialResponse = 5102,
        CMNewCredentialResponseAck = 5112,

        CMSetCredential = 5003,
        CMSetCredentialAck = 5013,

        CMSetCredentialResponse = 5103,
        CMSetCredentialResponseAck = 5113,

        CMDelCredential = 5004,
        CMDelCredentialAck = 5014,

        CMDelCredentialResponse = 5104,
        CMDelCredentialResponseAck = 5114,

        SetTime = 4006,
        SetTimeAck = 4016,

        GetPublicKey = 4007,
        GetPublicKeyAck = 4017,

        SetWindowsCredentials = 4008,
        SetWindowsCredentialsAck = 4018,

        SetWindowsCredentialsResponse = 4108,
        SetWindowsCredentialsResponseAck = 4118,

        SetIdleOffTime = 4009,
        SetIdleOffTimeAck = 4019,

        CardPurchaseTransaction = 4010,
        CardPurchaseTransactionAck = 4020,

        CardPurchaseTransactionResponse = 4110,
        CardPurchaseTransactionResponseAck = 4120,
        
        /// <summary>
        /// Each NFC test command pairs its request with a Response member at plus 10 instead of an
        /// Ack, and has no further codes: ReadNfcEeprom is 4012 and ReadNfcEepromResponse is 4022.
        /// </summary>
        ReadNfcEeprom = 4012,
        ReadNfcEepromResponse = 4022,

        WriteNfcEeprom = 4013,
        WriteNfcEepromResponse = 4023,

        ReadNfcRegister = 4014,
        ReadNfcRegisterResponse = 4024,

        WriteNfcRegister = 4015,
        WriteNfcRegisterResponse = 4025,

        StartNFCTest = 4016,
        StartNFCTestResponse = 4026,

        StopNFCTest = 4017,
        StopNFCTestResponse = 4027,

        CancelTransaction = 4900,
        CancelTransactionAck = 4910,

        EnableLogging = 8000,
        EnableLoggingAck = 8010,

        DisableLogging = 8001,
        DisableLoggingAck = 8011,

        /// <summary>
        /// LoggingData and its response differ by 1 rather than by the offsets used elsewhere.
        /// </summary>
        LoggingData = 8100,
        LoggingDataResponse = 8101,

        /// <summary>
        /// KeyPress through RequestDeviceDetails use only the plus-10 acknowledgement, for example
        /// 15004 and 15014.
        /// </summary>
        KeyPress = 15001,
        KeyPressAck = 15011,

        RequestScreen = 15002,
        RequestScreenAck = 15012,

        RequestPowerDetails = 15003,
        RequestPowerDetailsAck = 15013,

        RequestDeviceDetails = 15004,
        RequestDeviceDetailsAck = 15014,
    }
}
