using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// The numbers are endpoint identifiers sent to the device, so gaps between them are not free
    /// slots to renumber.
    /// </summary>
    public enum DeviceEndpointType
    {
        Info = 0,               //Provides device services
        Discovery = 1,          //Provides device discovery endpoints
        Echo = 2,               //Provides command and status echo and is primarily used in MTU testing
        Demo = 3,               //Provides EMV transaction interface
        /// <summary>
        /// Serenity and CryptoCurrency both have value 4, so a packet with endpoint 4 compares
        /// equal to either member.
        /// </summary>
        Serenity = 4,           //Serenity provides interface to device UI and network services for desktop devices
        CryptoCurrency = 4,		//CryptoCurrency provides interface to device key management, dapp management and transaction signing for crypto currency wallet service
        LantarioBRIRETO = 7,			//LantarioBRIRETO provides interface speciifc to BRIRETO firmware actions.
        LogServer = 8,          //Log server provides interface logging
        EMVTestServer = 9,      //EMV Test server provides interface for EMV tests
        Test = 15,              //Dummy endpoint for performance testing
        KeyLoad = 20,           //Key load endpoint
        /// <summary>
        /// Firmware download uses 100 and the PA test server 240, both outside the low range used
        /// by the other endpoints.
        /// </summary>
        LantarioFirmwareDownload = 100,    //Lantario device firmware download endpoint
        
        PATestServer = 240      //PA test server provides interface for PA tests
    }
}
