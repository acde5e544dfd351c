namespace TransferService.Core.Enum
{
    /// <summary>
    /// The pattern is request, ack = request + 10, response = request + 100, and response ack =
    /// response + 10. For example, 4001, 4011, 4101, 4111.
    /// </summary>
    public enum SerenityMessageType : ushort
    {
        /// <summary>
        /// Codes in the 1000s address discovery, 4000s device functions, 5000s the credential
        /// manager, 8000s logging, and 15000s the UI.
        /// </summary>
        GetDiscoveryEndpoint = 1000,                    //Discovery endpoint
        GetDiscoveryEndpointAck = 1010,                 //Discovery endpoint ack

        GetDiscoveryEndpointVersion = 1001,             //Discovery endpoint version
        GetDiscoveryEndpointVersionAck = 1011,          //Discovery endpoint version ack

        GetTransactionState = 4000,                     //Get transaction state
        GetTransactionStateAck = 4010,                  //Get transaction state ack

        DeviceActivation = 4001,                        //Device activation
        DeviceActivationAck = 4011,					    //Device activation ack

        DeviceActivationResponse = 4101,				//Device activation response
        DeviceActivationResponseAck = 4111,			    //Device activate response ack

        GetWindowsCredentials = 4002,				    //Get windows credentials
        GetWindowsCredentialsAck = 4012,				//Get windows credentials ack

        GetWindowsCredentialsResponse = 4102,			//Get windows credentials response
        GetWindowsCredentialsResponseAck = 4112,		//Get windows credentials response ack

        ChangePIN = 4003,                               //Change PIN
        ChangePINAck = 4013,                            //Change PIN ack

        ChangePINResponse = 4103,                       //Change PIN response
        ChangePINResponseAck = 4113,                    //Change PIN response ack

        GetOfflineWindowsCredentials = 4004,            //Get offline windows credentials
        GetOfflineWindowsCredentialsAck = 4014,         //Get offline windows credentials ack

        GetOfflineWindowsCredentialsResponse = 4104,    //Get offline windows credentials response
        GetOfflineWindowsCredentialsResponseAck = 4114, //Get offline windows credentials response ack

        GetOAuth2Credentials = 4005,                    //Get OAuth2 Credentials
        GetOAuth2CredentialsAck = 4015,                 //Get OAuth2 Credentials ack

        GetOAuth2CredentialsResponse = 4105,            //Get OAuth2 Credentials response
        GetOAuth2CredentialsResponseAck = 4115,         //Get OAuth2 Credentials response ack

        /// <summary>
        /// Credential manager codes follow the same layout from base 5000: 5000, 5010, 5100, 5110.
        /// </summary>
        CMListCredentials = 5000,                       //Credential Manager List Credentials
        CMListCredentialsAck = 5010,                    //Credential Manager List Credentials ack

        CMListCredentialsResponse = 5100,               //Credential Manager List Credentials response
        CMListCredentialsResponseAck = 5110,            //Credential Manager List Credentials response ack

        CMGetCredential = 5001,                         //Credential Manager Get Credential
        CMGetCredentialAck = 5011,                      //Credential Manager Get Credential ack

        CMGetCredentialResponse = 5101,                 //Credential Manager Get Credential response
        CMGetCredentialResponseAck = 5111,              //Credential Manager Get Credential response ack

        CMNewCredential = 5002,                         //Credential Manager New Credential
        CMNewCredentialAck = 5012,                      //Credential Manager New Credential ack

        CMNewCredentialResponse = 5102,                 //Credential Manager New Credential response
        CMNewCredentialResponseAck = 5112,              //Credential Manager New Credential response ack

        CMSetCredential = 5003,                         //Credential Manager Set Credential
        CMSetCredentialAck = 5013,                      //Credential Manager Set Credential ack

        CMSetCredentialResponse = 5103,                 //Credential Manager Set Credential response
        CMSetCredentialResponseAck = 5113,              //Credential Manager Set Credential response ack

        CMDelCredential = 5004,                         //Credential Manager Delete Credential
        CMDelCredentialAck = 5014,                      //Credential Manager Delete Credential ack

        CMDelCredentialResponse = 5104,                 //Credential Manager Delete Credential response
        CMDelCredentialResponseAck = 5114,              //Credential Manager Delete Credential response ack

        SetTime = 4006,				                    //Set time
        SetTimeAck = 4016, 			                    //Set time ack

        GetPublicKey = 4007, 			                //Get public key
        GetPublicKeyAck = 4017, 		                //Get public key ack

        SetWindowsCredentials = 4008,                   //Set windows credentials
        SetWindowsCredentialsAck = 4018,                //Set windows credentials ack

        SetWindowsCredentialsResponse = 4108,           //Set windows credentials response
        SetWindowsCredentialsResponseAck = 4118,        //Set windows credentials response ack
        
        SetIdleOffTime = 4009,                          //Set idle off time
        SetIdleOffTimeAck = 4019,                       //Set idle off time ack

        /// <summary>
        /// From here the plus-10 ack values fall inside the 4000-4027 range, which is also used by
        /// the earlier request and ack codes.
        /// </summary>
        CardPurchaseTransaction = 4010,				    //Card purchase transaction
        CardPurchaseTransactionAck = 4020,			    //Card purchase transaction ack

        CardPurchaseTransactionResponse = 4110,			//Card purchase transaction response
        CardPurchaseTransactionResponseAck = 4120,		//Card purchase transaction response ack

        /// <summary>
        /// The NFC codes pair each request with a Response at request plus 10 rather than an Ack.
        /// </summary>
        ReadNfcEeprom = 4012,                           //Read NFC EEPROM
        ReadNfcEepromResponse = 4022,                   //Read NFC EEPROM response

        WriteNfcEeprom = 4013,                          //Write NFC EEPROM
        WriteNfcEepromResponse = 4023,                  //Write NFC EEPROM response

        ReadNfcRegister = 4014,                         //Read NFC Register
        ReadNfcRegisterResponse = 4024,                 //Read NFC Register response

        WriteNfcRegister = 4015,                        //Write NFC Register
        WriteNfcRegisterResponse = 4025,                //Write NFC Register response

        StartNFCTest = 4016,	                        //Start NFC Test
        StartNFCTestResponse = 4026,                    //Start NFC Test response

        StopNFCTest = 4017,	                            //Stop NFC Test
        StopNFCTestResponse = 4027,                     //Stop NFC Test response

        /// <summary>
        /// Marked DEBUG. The ack is 4910, the request plus 10.
        /// </summary>
        CancelTransaction = 4900,                       //DEBUG - Cancel transaction
        CancelTransactionAck = 4910,                    //DEBUG - Cancel transaction ack

        EnableLogging = 8000,                           //Enable logging
        EnableLoggingAck = 8010,                        //Enable logging ack

        DisableLogging = 8001,                          //Disable logging
        DisableLoggingAck = 8011,                       //Disable logging ack

        /// <summary>
        /// LoggingData pairs with a response one above it, 8101, rather than the plus-10 or
        /// plus-100 steps.
        /// </summary>
        LoggingData = 8100,                             //Logging data
        LoggingDataResponse = 8101,                     //Logging data response

        /// <summary>
        /// The key and screen codes keep the plus-10 ack rule: 15001 -&gt; 15011.
        /// </summary>
        KeyPress = 15001,                               //Key press
        KeyPressAck = 15011,                            //Key press ack

        RequestScreen = 15002,                          //Request screen data
        RequestScreenAck = 15012,                       //Request screen data ack
    }
}
