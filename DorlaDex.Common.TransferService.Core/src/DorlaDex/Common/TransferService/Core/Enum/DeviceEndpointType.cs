/*
 * Endpoint numbers that route a packet to a device-side service, stored as int and spread from 0
 * to 255 with gaps.
 */
namespace DorlaDex.Common.TransferService.Core.Enum
{
    using System;

    public enum DeviceEndpointType : int
    {
        Info = 0, // New includes discovery response AND messenger
        Discovery = 1, // Deprecated after merging Discovery Response and Messaging
        Echo = 2, // For MsgPack testing
        Demo = 3,

        /// <summary>
        /// Serenity and CryptoCurrency share the value 4, so once a number is cast to this enum the
        /// two cannot be told apart.
        /// </summary>
        Serenity = 4,
        CryptoCurrency = 4,

        LantarioBRIRETO = 7,
        LogServer = 8, // Server for storing logs received from the device, should be active when Test button is used on keyboard / endpoint is opened.
        EMVTestServer = 9,

        Test = 15, // Test endpoint for the Garranor to respond with a generic test buffer

        KeyLoad = 20, // Added for the key loader program

        LantarioFirmwareDownload = 100, // Firmware Download Endpoint support for Lantario 1.6+ devices
        
        PATestServer = 240, // PATester endpoint

        /// <summary>
        /// Poll takes 255, the largest value a single byte can hold.
        /// </summary>
        Poll = 255, // Added for the key loader program

        KeyboardEndpoint = 5,
        DiscoveryEndpoint = Info,
        DemoEndpoint = Demo,
        Peripheral = Serenity,
        SerenityCompanion = Serenity,
        BRIRETOEndpoint = Serenity,
        Credentials = LantarioBRIRETO
    }
}
