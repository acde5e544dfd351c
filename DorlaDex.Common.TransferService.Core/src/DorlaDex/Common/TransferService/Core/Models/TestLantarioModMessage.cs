/*
 * Builds the MsgPack request buffers for the PATester device tests and defines the shapes of their
 * replies. Every builder takes the same path: MessageBaseHelper.CreateMessageBase makes a header
 * carrying the command code. Tests without arguments pack that header alone. Tests with arguments
 * pass the header to a request subclass, whose constructor hands it to the MessageBase
 * constructor; the arguments are then set and the subclass is packed. Command codes sit in the
 * 2000 range, one per test. In every class the message-pack keys start at 2 and rise by one per
 * property, so a new field takes the next free key and existing keys must keep their numbers for
 * both sides to agree.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;
using DorlaDex.Common.TransferService.Core.Enum;

namespace DorlaDex.Common.TransferService.Core.Models
{
    /// <summary>
    /// GetDeviceDetails Response Message
    /// </summary>
    public class GetDeviceDetailsLantarioModResponse : MessageBase
    {
        /// <summary>
        /// Status
        /// </summary>
        [MessagePackMember(2)]
        public int Status { get; set; }

        /// <summary>
        /// CpuId
        /// </summary>
        [MessagePackMember(3)]
        public byte[] CpuId { get; set; }

        /// <summary>
        /// clentID
        /// </summary>
        [MessagePackMember(4)]
        public string? Id { get; set; }

        /// <summary>
        /// MAC
        /// </summary>
        [MessagePackMember(5)]
        public string? MacAddress { get; set; }

        /// <summary>
        /// SOM Serial Number
        /// </summary>
        [MessagePackMember(6)]
        public string? PCBSerialNo { get; set; }

        /// <summary>
        /// Host Name - For detecting hardware version
        /// </summary>
        [MessagePackMember(7)]
        public string? HostName { get; set; }

        /// <summary>
        /// Firmware Revision
        /// </summary>
        [MessagePackMember(8)]
        public string? Version { get; set; }
    }

    /// <summary>
    /// GetPowerDetails Request Message
    /// </summary>
    public class GetPowerDetailsLantarioModRequest : MessageBase
    {
        /// <summary>
        /// Battery Charge Enable Request
        /// </summary>
        [MessagePackMember(2)]
        public int EnablePOE { get; set; }

        public GetPowerDetailsLantarioModRequest()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messageBase"></param>
        public GetPowerDetailsLantarioModRequest(MessageBase messageBase)
          : base(messageBase)
        {
        }
    }

    /// <summary>
    /// detailsLantarioModResponse Message
    /// </summary>
    public class GetPowerDetailsLantarioModResponse : MessageBase
    {
        /// <summary>
        /// Status
        /// </summary>
        [MessagePackMember(2)]
        public int Status { get; set; }

        /// <summary>
        /// Status of Power Up
        /// </summary>
        [MessagePackMember(3)]
        public int PowerOkPressed { get; set; }

        /// <summary>
        /// Status of DC Ok
        /// </summary>
        [MessagePackMember(4)]
        public int DCOkPressed { get; set; }

        /// <summary>
        /// Status of Chg Ok
        /// </summary>
        [MessagePackMember(5)]
        public int ChgOkPressed { get; set; }

        /// <summary>
        /// Status of Poe Pg
        /// </summary>
        [MessagePackMember(6)]
        public int PoePGPressed { get; set; }

        /// <summary>
        /// Status of 3v3 Pg
        /// </summary>
        [MessagePackMember(7)]
        public int PGood3v3Pressed { get; set; }

        /// <summary>
        /// Status of Core Power
        /// </summary>
        [MessagePackMember(8)]
        public int PGoodCorePressed { get; set; }

        /// <summary>
        /// Status of Ddr Pg
        /// </summary>
        [MessagePackMember(9)]
        public int PGoodDDRPressed { get; set; }

        /// <summary>
        /// Battery Voltage
        /// </summary>
        [MessagePackMember(10)]
        public int BatVolt { get; set; }
    }

    /// <summary>
    /// GetTamperStatus Response Message
    /// </summary>
    public class GetTamperStatusLantarioModResponse : MessageBase
    {
        /// <summary>
        /// Status
        /// </summary>
        [MessagePackMember(2)]
        public int Status { get; set; }

        /// <summary>
        /// Tamper Status(Device ID)
        /// </summary>
        [MessagePackMember(3)]
        public int TamperStatus { get; set; }
    }

    /// <summary>
    /// ResetTamper Response Message
    /// </summary>
    public class ResetTamperLantarioModResponse : MessageBase
    {
        /// <summary>
        /// Status
        /// </summary>
        [MessagePackMember(2)]
        public int Status { get; set; }
    }

    /// <summary>
    /// GetUSBATestDetails Response Message
    /// </summary>
    public class GetUSBATestDetailsLantarioModResponse : MessageBase
    {
        /// <summary>
        /// Status
        /// </summary>
        [MessagePackMember(2)]
        public int Status { get; set; }

        /// <summary>
        /// USB Status String
        /// </summary>
        [MessagePackMember(3)]
        public string? USBStatus { get; set; }
    }

    /// <summary>
    /// ConfigureWifi Request
    /// </summary>
    public class ConfigureWifiLantarioModRequest : MessageBase
    {
        /// <summary>
        /// Wifi Mode
        /// 0-WifiStationMode
        /// 1-WifiApMode
        /// </summary>
        [MessagePackMember(2)]
        public string? Mode { get; set; }

        /// <summary>
        /// Wifi SSID(Service set identifie)
        /// </summary>
        [MessagePackMember(3)]
        public string? Ssid { get; set; }

        /// <summary>
        /// Wifi Password
        /// </summary>
        [MessagePackMember(4)]
        public string? Pwd { get; set; }

        public ConfigureWifiLantarioModRequest()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messageBase"></param>
        public ConfigureWifiLantarioModRequest(MessageBase messageBase)
          : base(messageBase)
        {
        }
    }

    /// <summary>
    /// ConfigureWifi Response
    /// </summary>
    public class ConfigureWifiLantarioModResponse : MessageBase
    {
        /// <summary>
        /// Status
        /// </summary>
        [MessagePackMember(2)]
        public int Status { get; set; }

        /// <summary>
        /// Status String
        /// </summary>
        [MessagePackMember(3)]
        public string? ConfStatus { get; set; }
    }

    /// <summary>
    /// SetFactoryReset Message
    /// </summary>
    public class SetFactoryResetLantarioModResponse : MessageBase
    {
        /// <summary>
        /// Status
        /// </summary>
        [MessagePackMember(2)]
        public int Status { get; set; }
    }

    /// <summary>
    /// Creates the PATester LantarioMod Message
    /// </summary>
    public static class PATesterLantarioModMessage
    {
        /// <summary>
        /// get device details
        /// </summary>
        public static byte[] CreateGetDeviceDetails()
        {
            // Code 2000 needs no arguments, so the header built here is the whole message.
            MessageBase messageBase = MessageBaseHelper.CreateMessageBase((int)PATesterLantarioModMessageType.GetDeviceDetails, true);

            var data = MessageBaseHelper.PackMessage(messageBase);

            return data;
        }

        /// <summary>
        /// get power details
        /// </summary>
        public static byte[] CreateGetPowerDetails(int enablePOE)
        {
            // Code 2001 carries one argument, so the header is made first and then handed to the
            // request constructor, which passes it on to the MessageBase constructor.
            MessageBase messageBase = MessageBaseHelper.CreateMessageBase((int)PATesterLantarioModMessageType.GetPowerDetails, true);
            // The object initializer runs after the constructor, so EnablePOE is set on an object
            // that already holds the header; it is packed under key 2.
            GetPowerDetailsLantarioModRequest message = new GetPowerDetailsLantarioModRequest(messageBase)
            {
                EnablePOE = enablePOE
            };

            // The subclass is packed rather than messageBase, because only the subclass holds
            // EnablePOE; packing messageBase here would send the header without the argument.
            var data = MessageBaseHelper.PackMessage(message);

            return data;
        }

        /// <summary>
        /// get tamper status
        /// </summary>
        public static byte[] CreateGetTamperStatus()
        {
            // Code 2002 sends no arguments, so the bare header is packed.
            MessageBase messageBase = MessageBaseHelper.CreateMessageBase((int)PATesterLantarioModMessageType.GetTamperStatus, true);

            var data = MessageBaseHelper.PackMessage(messageBase);

            return data;
        }

        /// <summary>
        /// reset tamper
        /// </summary>
        public static byte[] CreateResetTamper()
        {
            // Code 2003 is header only, like 2002, so only the code number tells the two apart in
            // the packed bytes.
            MessageBase messageBase = MessageBaseHelper.CreateMessageBase((int)PATesterLantarioModMessageType.ResetTamper, true);

            var data = MessageBaseHelper.PackMessage(messageBase);

            return data;
        }

        /// <summary>
        /// get usba test details
        /// </summary>
        public static byte[] CreateGetUSBATestDetails()
        {
            // The builders use 2000 to 2003, 2005, 2006 and 2010, so the codes are not contiguous
            // and each one must be taken as written.
            MessageBase messageBase = MessageBaseHelper.CreateMessageBase((int)PATesterLantarioModMessageType.GetUSBATestDetails, true);

            var data = MessageBaseHelper.PackMessage(messageBase);

            return data;
        }

        /// <summary>
        /// configure wifi
        /// </summary>
        public static byte[] CreateConfigureWifi(string mode, string ssid, string pwd)
        {
            // Code 2006 carries three strings, so it takes the same wrap-then-initialize path as
            // 2001.
            MessageBase messageBase = MessageBaseHelper.CreateMessageBase((int)PATesterLantarioModMessageType.ConfigureWifi, true);

            // Mode, Ssid and Pwd go to keys 2, 3 and 4 in that order; the properties are nullable,
            // so null arguments are accepted here without a check.
            ConfigureWifiLantarioModRequest message = new ConfigureWifiLantarioModRequest(messageBase)
            {
                Mode = mode,
                Ssid = ssid,
                Pwd = pwd
            };

            // As in CreateGetPowerDetails, the request subclass is packed so that the three
            // strings travel with the header.
            var data = MessageBaseHelper.PackMessage(message);

            return data;
        }

        /// <summary>
        /// factory reset
        /// </summary>
        public static byte[] CreateFactoryReset()
        {
            // Code 2010 has no arguments; this method only builds the bytes, and sending them is
            // up to the caller.
            MessageBase messageBase = MessageBaseHelper.CreateMessageBase((int)PATesterLantarioModMessageType.FactoryReset, true);

            var data = MessageBaseHelper.PackMessage(messageBase);

            return data;
        }
    }
}
