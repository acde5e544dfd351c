/*
 * Command codes for the key loading protocol, stored as ushort. Requests sit in the 1000s, and
 * each acknowledgement is its request plus 100; for example, LockDevice is 1008 and LockDeviceAck
 * is 1108.
 */
using System;

namespace TransferService.Core.Enum
{
    public enum KeyLoadingMessageType : ushort
    {
        GetSerial = 1001,
        /// <summary>
        /// Only this acknowledgement is computed from its request, so GetSerialAck is 1101 and
        /// follows any change to GetSerial; the other acknowledgements are literals that must be
        /// edited in step by hand.
        /// </summary>
        GetSerialAck = GetSerial + 100,

        SetPEDECDSAKeys = 1013,
        SetPEDECDSAKeysAck = 1113,

        GetTerminalPublicKey = 1021,
        GetTerminalPublicKeyAck = 1121,

        SetPEDRCDSAKeySignature = 1014,
        SetPEDECDSAKeySignatureAck = 1114, // Should be the same

        // Raw Cert datastore
        SetGatewayPublicECDSAKey = 1015,
        SetGatewayPublicECDSAKeyAck = 1115,

        // Raw Cert datastore
        SetGatewayPublicECDSASigningKey = 1016,
        SetGatewayPublicECDSASigningKeyAck = 1116,

        SetManufacturePublicECDSAKey = 1017,
        SetManufacturePublicECDSAKeyAck = 1117,
        
        StoreCertificate = 1018,
        SetCertificateAck = 1118, // Temporary

        PowerOff = 1006,
        PowerOffAck = 1106,

        GetSupportedMessagesList = 1007,
        GetSupportedMessagesListAck = 1107,

        LockDevice = 1008,
        LockDeviceAck = 1108,

        GetFirmwareVersion = 1009,
        GetFirmwareVersionAck = 1109,

        SetTerminalDESKeys = 1011,
        SetTerminalDESKeysAck = 1111,

        GenTerminalKeys = 1020,
        GenTerminalKeysAck = 1120,

        SetTerminalDateTime = 1012,
        SetTerminalDateTimeAck = 1112
    }
}
