/*
 * Holds the GATT service and characteristic identifiers, grouped per service: an identity service,
 * a comms service with data and status characteristics in each direction, a FIDO comms service
 * with four characteristics, and one more service with TX and RX. DeviceBase picks its send target
 * by matching GarranorCommsService or FidoCommsService. These fields are static and not readonly,
 * so any assignment changes the value for every later lookup in the process.
 */
using System;

namespace DorlaDex.Common.TransferService.Core.Consts
{
    public static class GattGUID
    {
        public static string VendorOIU = "2CA02F";

        /// <summary>
        /// Each Guid is parsed from 32 hex digits without hyphens, a form the Guid string
        /// constructor accepts. The identity and comms identifiers differ only in their first
        /// segment.
        /// </summary>
        public static Guid GarranorIdService = new Guid("c5b60100cc8c4448b6e2f3abd252a895");
        public static Guid GarranorIdCharacteristic = new Guid("c5b60101cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// DeviceBase sends status here, and sends commands here unless the Fido endpoint is
        /// requested.
        /// </summary>
        public static Guid GarranorCommsService = new Guid("c5b60200cc8c4448b6e2f3abd252a895");
        public static Guid DataCharacteristicTX = new Guid("c5b60201cc8c4448b6e2f3abd252a895");
        public static Guid DataCharacteristicRX = new Guid("c5b60203cc8c4448b6e2f3abd252a895");
        public static Guid StatusCharacteristicTX = new Guid("c5b60204cc8c4448b6e2f3abd252a895");
        public static Guid StatusCharacteristicRX = new Guid("c5b60202cc8c4448b6e2f3abd252a895");

        /// <summary>
        /// SendCommand switches to the service matching this identifier for the Fido endpoint type.
        /// </summary>
        public static Guid FidoCommsService = new Guid("0000fffd00001000800000805f9b34fb");
        public static Guid FidoWriteCharacteristic = new Guid("f1d0fff1deaaeceeb42fc9ba7ed623bb");
        public static Guid FidoNotifyCharacteristic = new Guid("f1d0fff2deaaeceeb42fc9ba7ed623bb");
        public static Guid FidoReadCharacteristic = new Guid("f1d0fff3deaaeceeb42fc9ba7ed623bb");
        public static Guid FidoReadWriteCharacteristic = new Guid("f1d0fff4deaaeceeb42fc9ba7ed623bb");

        public static Guid SERVICE_UUID = new Guid("d973f2e0b19e11e29e960800200c9a66");
        public static Guid TX_CHAR_UUID = new Guid("d973f2e1b19e11e29e960800200c9a66");
        public static Guid RX_CHAR_UUID = new Guid("d973f2e2b19e11e29e960800200c9a66");
    }
}
