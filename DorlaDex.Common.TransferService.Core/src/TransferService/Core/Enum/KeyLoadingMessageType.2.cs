namespace TransferService.Core.Enum
{
    /// <summary>
    /// Unlike the Demo codes, each ack here is its request plus 100 (1001 -&gt; 1101, 1013 -&gt;
    /// 1113).
    /// </summary>
    public enum KeyLoadingMessageType : ushort
    {
        GetSerial = 1001, 			                 	// Get device serial number
        GetSerialAck = 1101, 				            // Get device serial number ack

        SetPEDECDSAKeys = 1013, 			            // Set PED ECDSA key pair
        SetPEDECDSAKeysAck = 1113, 			            // Set PED ECDSA key pair ack

        /// <summary>
        /// The enum name and its ack name differ in spelling, so callers must use each name exactly
        /// as declared.
        /// </summary>
        SetPEDRCDSAKeySignature = 1014, 	            // Set PED ECDSA key signature
        SetPEDECDSAKeySignatureAck = 1114, 	            // Set PED ECDSA key signature ack

        SetGatewayPublicECDSAKey = 1015, 		        // Set gateway public ECDSA key
        SetGatewayPublicECDSAKeyAck = 1115,             // Set gateway public ECDSA key ack

        SetGatewayPublicECDSASigningKey = 1016,         // Set gateway public ECDSA signing key
        SetGatewayPublicECDSASigningKeyAck = 1116,      // Set gateway public ECDSA signing key ack

        SetManufacturePublicECDSAKey = 1017,            // Set manufacturer public ECDSA key
        SetManufacturePublicECDSAKeyAck = 1117,         // Set manufacturer public ECDSA key ack

        /// <summary>
        /// Requests are grouped by meaning rather than numeric order. Check the number, not the
        /// position, before adding a code.
        /// </summary>
        PowerOff = 1006, 			                    // Power off device
        PowerOffAck = 1106, 				            // Power off device ack

        GetSupportedMessagesList = 1007, 			    // Get supported messages list
        GetSupportedMessagesListAck = 1107, 			// Get supported messages list ack

        LockDevice = 1008, 			                    // Lock device on completion of setup
        LockDeviceAck = 1108, 				            // Lock device on completion of setup ack

        GetFirmwareVersion = 1009, 			            // Get firmware version
        GetFirmwareVersionAck = 1109, 		            // Get firmware version ack

        SetTerminalDESKeys = 1011, 			            // Set terminal device DES key pair
        SetTerminalDESKeysAck = 1111, 		            // Set terminal device DES key pair ack

        SetTerminalDateTime = 1012, 			        // Set terminal device date & time
        SetTerminalDateTimeAck = 1112, 		            // Set terminal device date & time ack
    }
}
