/*
 * Result codes for GarraNor operations, stored as int. Values 0 to 18 run without gaps: 0 is
 * success, 1 to 3 come from user actions, and the rest report card, device or account conditions
 * or ask for a follow-up step such as activation, a PIN set, verify or change, or a firmware
 * update.
 */
namespace TransferService.Core.Enum
{
    public enum GarraNorResponseCodeType : int
    {
        Okay = 0,                       // CardResponseCode.Approved
        IncorrectPIN = 1,               // CardResponseCode.IncorrectPIN (user action)
        UserTimeout = 2,                // CardResponseCode.Timeout (user action)
        UserCancel = 3,                 // CardResponseCode.Cancelled (user action)
        PINTriesExceeded = 4,           // CardResponseCode.PINTriesExceeded (Card error condition)
        DorladexTimeout = 5,
        ReturnForService = 6,           // CardResponseCode.ReturnForService (Device error condition)
        DeviceNotActivated = 7,         // CardResponseCode.NotActivated (Account status condition)
        CredentialsNotStored = 8,       // CardResponseCode.NotStored - for credentials in the Core
        OfflinePINNotStored = 9,        // CardResponseCode.PINNotStored - for the offline PIN
        UpdatedNeeded = 10,             // CardResponseCode.FixedFirmware (LantarioScript Load)
        SetPINNeeded = 11,              // For Card #107 SecurityCodePin Set
        AccountError = 12,              // CardResponseCode.AccountError
        ReplacementNeeded = 13,         // CardResponseCode.ReplacementIssue
        SecurityCodePinSetNeeded = 14,  // CardResponseCode.PinForSecurityCode
        PinVerifyNeeded = 15,           // CardResponseCode.VerifyPin
        PinChangeNeeded = 16,           // CardResponseCode.ChangePin
        SecurityCodeVerifyNeeded = 17,  // CardResponseCode.SecurityCodeVerify
        ReactivateNeeded = 18,          // CardResponseCode.ActivateFirst

        /// <summary>
        /// Codes 19 to 98 are unused, so new card conditions can go there without touching 99,
        /// which marks an unrecognised response, or the errors at 100 and above.
        /// </summary>
        UnknownResponse = 99,

        ParameterError = 100,
        EepromIOError = 101
    }
}
