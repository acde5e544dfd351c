namespace TransferService.Core.Enum
{
    /// <summary>
    /// This is the first-level reply to a command: whether the device took it. The result of the
    /// command itself is carried by GarraNorResponseCodeType.
    /// </summary>
    public enum GarraNorAckType
    {
        /// <summary>
        /// Only 0 means the command was accepted. Every other value gives the reason it was not
        /// acted on.
        /// </summary>
        Acknowledge = 0,							//Command received & understood
        NotAcknowledged = 1,						//Command not received or misunderstood 
        Busy = 2,									//Command received & understood but busy
        NeedUpdate = 3,							    //Command received & understood but requires an update
        ReturnForService = 4,						//Command received & understood but device required for service
        NeedActivation = 5,						    //Command received & understood but device requires activation
        NeedRestart = 6,						    //Command received & understood but device requires restart		
    }

    /// <summary>
    /// This is the outcome of a completed command. 0 is success, 1-13 are device or user
    /// conditions, and 99 and above are protocol or I/O faults.
    /// </summary>
    public enum GarraNorResponseCodeType
    {
        Okay = 0,									//Command completed successfully
        IncorrectPIN = 1,  							//User presented incorrect PIN
        UserTimeout = 2,							//Command timed out waiting for user response		
        UserCancel = 3,							    //User pressed cancel		
        PINTriesExceeded = 4,			            //Device locked, no. of retries exceeded
        DorladexTimeout = 5,						//Command timed out
        ReturnForService = 6,						//Device required for service		
        DeviceNotActivated = 7,					    //Device requires activation	
        CredentialsNotStored = 8,					//Device does not have any credentials	
        OfflinePINNotStored = 9,				    //Device does not have valid offline PIN
        UpdatedNeeded = 10,						    //Device requires update
        SetPINNeeded = 11,						    //Device user interface does not have a valid PIN
        AccountError = 12,						    //Device or user's account require non service attention
        ReplacementNeeded = 13,					    //Device needs replacement
        /// <summary>
        /// 99 is the code for a device reply that could not be interpreted.
        /// </summary>
        UnknownResponse = 99,					    //Device response not understood
        ParameterError = 100,					    //Device parameter error
        EepromIOError = 101,					    //Device EEPROM I/O error
    }
}
