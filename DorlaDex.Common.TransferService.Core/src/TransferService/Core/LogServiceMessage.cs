/*
 * Builds serialized log-service command messages for rewind, stop, start, forward and get. Each
 * method casts its enum code to ushort and passes it, with true, to
 * MessageBaseHelper.CreateMessageBase. It then packs the result into a byte array with
 * MessageBaseHelper.PackMessage. The methods share no state and can be called in any order.
 */
using MsgPack.Serialization;
using TransferService.Core.Models;

namespace TransferService.Core
{
    public static class LogServiceMessage
    {
        public static byte[] CreateRewindLogMessage()
        {

            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((ushort)Enum.LogServiceMessageType.Rewind, true));

        }
        public static byte[] CreateStopLogMessage()
        {

            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((ushort)Enum.LogServiceMessageType.Stop, true));

        }
        public static byte[] CreateStartLogMessage()
        {

            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((ushort)Enum.LogServiceMessageType.Start, true));

        }
        public static byte[] CreateForwardLogMessage()
        {

            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((ushort)Enum.LogServiceMessageType.Forward, true));

        }
        public static byte[] CreateGetLogMessage()
        {

            return MessageBaseHelper.PackMessage(MessageBaseHelper.CreateMessageBase((ushort)Enum.LogServiceMessageType.Get, true));

        }

    }
}
