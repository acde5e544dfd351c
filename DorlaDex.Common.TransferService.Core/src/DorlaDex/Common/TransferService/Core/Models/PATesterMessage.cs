using TransferService.Core.Enum;
using TransferService.Core.Models;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public static class PATesterMessage
    {
        /// <summary>
        /// Gets the tamper status from device.
        /// </summary>
        /// <returns>Packed message for GetTamperStatus.</returns>
        public static byte[] CreateGetTamperStatus()
        {
            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((int)MessageType.UWCGetTamperStatus, true));
        }

        /// <summary>
        /// Creates the get WiFi details.
        /// </summary>
        /// <returns>Packed message for GetWifiDetails.</returns>
        public static byte[] CreateGetWifiDetails()
        {
            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((int)MessageType.UWCGetWifiDetails, true));
        }

        /// <summary>
        /// Creates the get device Power details.
        /// </summary>
        /// <returns>Packed message for GetPowerDetails.</returns>
        public static byte[] CreateGetPowerDetails(int enablePOE)
        {
            // The POE value is passed through as it is, with no range check here.
            return MessageBaseHelper.PackMessage(new GetPowerDetailsRequest(MessageBaseHelper.CreateMessageBase((int)MessageType.UWCGetPowerDetails, true))
            {
                EnablePOE = enablePOE
            });
        }

        /// <summary>
        /// Creates the get device USB details for Factory Test.
        /// </summary>
        /// <returns>Packed message for GetUSBDetails.</returns>
        public static byte[] CreateGetUSBATestDetails()
        {
            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((int)MessageType.UWCGetUSBDetails, true));
        }

        /// <summary>
        /// Creates the Set device into Factory Reset mode.
        /// </summary>
        /// <returns>Packed message for SetFactoryReset.</returns>
        public static byte[] CreateSetFactoryReset()
        {
            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((int)MessageType.UWCSetFactoryReset, true));
        }

    }
}
