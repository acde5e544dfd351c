/*
 * Holds the Bluetooth LE identifiers that the service uses to find devices and open their
 * channels. Each Guid is parsed from 32 hex digits without hyphens, a form the Guid string
 * constructor accepts. The Garranor identifiers share one 128-bit base and differ only in the last
 * four digits of the first group: 0100 and 0101 for the ID service and its characteristic, 0200
 * for the comms service, and 0201 to 0204 for the comms characteristics.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Consts
{
    /// <summary>
    /// The comms suffixes do not follow role order: DataCharacteristicTX is 0201,
    /// StatusCharacteristicRX is 0202, DataCharacteristicRX is 0203 and StatusCharacteristicTX is
    /// 0204, so match them by name, not by counting. FidoCommsService is the 16-bit value FFFD
    /// expanded with the standard Bluetooth base UUID, while the four Fido characteristics share
    /// their own base and differ only in fff1 to fff4. SERVICE_UUID, TX_CHAR_UUID and RX_CHAR_UUID
    /// likewise differ only in the last two digits of the first group, e0 to e2.
    /// </summary>
    public static class  GattGUID
    {
        /// <summary>
        /// Placeholder OIU for Discovery
        /// </summary>
        public static string VendorOIU = "2CA02F";

        /// <summary>
        /// Service UUID for Garranor Gatt Devices
        /// </summary>
        public static Guid GarranorIdService = new Guid("c5b60100cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// Characteristic UUID for Garranor Gatt Devices
        /// </summary>
        public static Guid GarranorIdCharacteristic = new Guid("c5b60101cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// Service UUID for Lantario Gatt Comms
        /// </summary>
        public static Guid GarranorCommsService = new Guid("c5b60200cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// Characteristic used by host to send commands to the device, device responds back on StatusCharacteristicRX
        /// </summary>
        public static Guid DataCharacteristicTX = new Guid("c5b60201cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// Characteristic used by the device to send responses back to a command previously sent by the host through DataCharacteristicTX
        /// </summary>
        public static Guid DataCharacteristicRX = new Guid("c5b60203cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// Characteristic used by the device to send status back to the host. Device will always check this characteristic even after DataCharacteristicTX is complete.
        /// </summary>
        public static Guid StatusCharacteristicTX = new Guid("c5b60204cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// Characteristic used by host to send status back to the device, device responds back on DataCharacteristicTX
        /// </summary>
        public static Guid StatusCharacteristicRX = new Guid("c5b60202cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// Service UUID for FIDO Comms
        /// </summary>
        public static Guid FidoCommsService = new Guid("0000fffd00001000800000805f9b34fb");

        /// <summary>
        /// Characteristic used by host to ACK a message from CTAP server
        /// </summary>
        public static Guid FidoWriteCharacteristic = new Guid("f1d0fff1deaaeceeb42fc9ba7ed623bb");

        /// <summary>
        /// Characteristic used by the device to send Notifications response back to a message read from FidoReadWriteCharacteristic
        /// </summary>
        public static Guid FidoNotifyCharacteristic = new Guid("f1d0fff2deaaeceeb42fc9ba7ed623bb");

        /// <summary>
        /// Characteristic used to send Notifications response from host to a message read from FidoReadCharacteristic
        /// </summary>
        public static Guid FidoReadCharacteristic = new Guid("f1d0fff3deaaeceeb42fc9ba7ed623bb");

        /// <summary>
        /// Characteristic used to read Notifications response from CTAP server or write to the CTAP server
        /// </summary>
        public static Guid FidoReadWriteCharacteristic = new Guid("f1d0fff4deaaeceeb42fc9ba7ed623bb");

        //
        // Public Constants
        //

        /// <summary>
        /// Service UUID for General Service Discovery Gatt Devices
        /// </summary>
        public static Guid SERVICE_UUID = new Guid("d973f2e0b19e11e29e960800200c9a66");

        /// <summary>
        /// GATT TX Characteristic UUID
        /// </summary>
        public static Guid TX_CHAR_UUID = new Guid("d973f2e1b19e11e29e960800200c9a66");

        /// <summary>
        /// GATT RX Characteristic UUID
        /// </summary>
        public static Guid RX_CHAR_UUID = new Guid("d973f2e2b19e11e29e960800200c9a66");

    }
}
