using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MsgPack;
using MsgPack.Serialization;
using DorlaDex.Common.TransferService.Core;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Holds process-wide counters in static properties, shared across all callers without locking.
    /// </summary>
    public static class MessageBaseHelper
    {
        public static int MessageSequenceNumber { get; set; }
        public static int TransactionSequenceNumber { get; set; }

        /// <summary>
        /// MsgPack.Cli generates its serializers with Reflection.Emit APIs that .NET no longer
        /// has, so the default context is switched once to its reflection-based serializers. The
        /// setter is internal in this version of the library.
        /// </summary>
        static MessageBaseHelper()
        {
            var emitterFlavor = typeof(SerializationContext).GetProperty("EmitterFlavor", BindingFlags.Instance | BindingFlags.NonPublic);
            emitterFlavor.SetValue(SerializationContext.Default, System.Enum.Parse(emitterFlavor.PropertyType, "ReflectionBased"));
        }

        /// <summary>
        /// Pre-increment means the first numbered message gets MSeq 1; without incrementing MSeq
        /// stays 0. The int counter wraps to negative after int.MaxValue.
        /// </summary>
        public static MessageBase CreateMessageBase(int messageType, bool incrementMSeq = true)
        {
            var messageBase = new MessageBase
            {
                MessageType = messageType,
            };

            if (incrementMSeq)
            {
                messageBase.MSeq = ++MessageSequenceNumber;
            }

            return messageBase;
        }

        /// <summary>
        /// TSeq follows the same rule with its own counter, independent of MSeq.
        /// </summary>
        public static TransactionMessageBase CreateTransactionMessageBase(int messageType, bool incrementMSeq, bool incrementTSeq = true)
        {
            var messageBase = new TransactionMessageBase(CreateMessageBase(messageType, incrementMSeq));

            if (incrementTSeq)
            {
                messageBase.TSeq = ++TransactionSequenceNumber;
            }

            return messageBase;
        }

        /// <summary>
        /// Serializes with the key order from the MessagePackMember attributes of T, not of the
        /// runtime type, so pass the concrete type.
        /// </summary>
        public static byte[] PackMessage<T>(T data)
        {
            var stream = new MemoryStream();
            var packer = MessagePackSerializer.Get<T>();
            packer.Pack(stream, data);
            return stream.ToArray();
        }

        /// <summary>
        /// Any failure, including a null or truncated reply, yields null (default T) rather than
        /// an exception, so callers check the result before reading it. A message with more
        /// fields than T has (a full message read as its MessageBase header) is read by its
        /// leading fields.
        /// </summary>
        public static T UnpackMessage<T>(byte[] response)
        {
            T result = default(T);
            try
            {
                var fieldCount = typeof(T).GetProperties().Select(p => p.GetCustomAttribute<MessagePackMemberAttribute>()).Where(a => a != null).Select(a => a.Id + 1).DefaultIfEmpty(0).Max();
                var fields = UnpackRawMessage(response);
                if (fields.Count > fieldCount)
                {
                    var leading = new MemoryStream();
                    Packer.Create(leading).Pack(new MessagePackObject(fields.Take(fieldCount).ToList()));
                    response = leading.ToArray();
                }

                using (var memoryStream = new MemoryStream(response))
                {
                    var unpackHelper = MessagePackSerializer.Get<T>();
                    result = unpackHelper.Unpack(memoryStream);
                }
            }
            catch (Exception)
            {
                // The hex string is built and discarded.
                Utils.ByteArrayToString(response);
                result = default(T);
            }

            return result;
        }

        /// <summary>
        /// Returns the top-level array elements; a non-list or unreadable reply gives an empty
        /// list.
        /// </summary>
        public static List<MessagePackObject> UnpackRawMessage(byte[] response)
        {
            List<MessagePackObject> result = new List<MessagePackObject>();
            try
            {
                using (var memoryStream = new MemoryStream(response))
                {
                    var objRaw = Unpacking.UnpackObject(memoryStream);
                    if (objRaw.IsList)
                    {
                        result = objRaw.AsList().ToList();
                    }
                }
            }
            catch (Exception)
            {
                Utils.ByteArrayToString(response);
            }

            return result;
        }
    }
}
