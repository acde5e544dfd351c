/*
 * Holds the shared header types and the helpers that number, pack and unpack every message.
 * MessageBaseHelper keeps two static counters that all builders draw from, so numbers rise across
 * every kind of message, and nothing here resets them. Packing and unpacking go through
 * MsgPack.Cli serializers chosen by the static type argument.
 */
using MsgPack;
using MsgPack.Serialization;

using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace TransferService.Core.Models {
	public class MessageBase {
		[MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
		public int MessageType { get; set; }
		[MessagePackMember(1, Name = "MSeq", NilImplication = NilImplication.MemberDefault)]
		public int MSeq { get; set; }

		public MessageBase() {

		}
		/// <summary>
		/// Copies the header fields so a subclass constructor can take a base built by
		/// MessageBaseHelper.
		/// </summary>
		public MessageBase(MessageBase messageBase) {
			MessageType = messageBase.MessageType;
			MSeq = messageBase.MSeq;
		}
	}

	public class TransactionMessageBase : MessageBase {
		[MessagePackMember(2, Name = "TSeq", NilImplication = NilImplication.MemberDefault)]
		public int TSeq { get; set; }

		public TransactionMessageBase() { }

		public TransactionMessageBase(MessageBase messageBase) : base(messageBase) { }

		public TransactionMessageBase(TransactionMessageBase transactionMessageBase) : base(transactionMessageBase) {
			TSeq = transactionMessageBase.TSeq;
		}
	}

	public static class MessageBaseHelper {

		/// <summary>
		/// Pre-incremented before use, so the first numbered message gets MSeq 1; the public
		/// setters let callers seed or reset the counters.
		/// </summary>
		public static int MessageSequenceNumber { get; set; }
		public static int TransactionSequenceNumber { get; set; }


		public static MessageBase CreateMessageBase(int messageType, bool incrementMSeq) {

			MessageBase message = new() {
				MessageType = messageType
			};
			// Without the increment, MSeq stays 0 until the caller assigns it, as the ack builders
			// do.
			if (incrementMSeq) {
				message.MSeq = ++MessageSequenceNumber;
			}
			return message;
		}

		public static TransactionMessageBase CreateTransactionMessageBase(int messageType, bool incrementMSeq, bool incrementTSeq) {

			// The header from CreateMessageBase is copied in, so MSeq is drawn before TSeq.
			TransactionMessageBase message = new(CreateMessageBase(messageType, incrementMSeq));

			if (incrementTSeq) {
				message.TSeq = ++TransactionSequenceNumber;
			}

			return message;
		}


		public static byte[] PackMessage<T>(T data) {

			// The serializer follows T as known at the call site, so passing a variable typed
			// MessageBase packs only the type and MSeq.
			var serializer = MessagePackSerializer.Get<T>();

			using var memoryStream = new MemoryStream();

			serializer.Pack(memoryStream, data);

			return memoryStream.ToArray();

		}

		public static T UnpackMessage<T>(byte[] response) {
			T message = default;

			try {

				using var memoryStream = new MemoryStream(response);
				var serializer = MessagePackSerializer.Get<T>();

				message = serializer.Unpack(memoryStream);

			} catch (Exception) {
				// The string this returns is discarded.
				DorlaDex.Common.TransferService.Core.Utils.ByteArrayToString(response);

				// Any failure, including a null or truncated buffer, yields null (default T), so
				// callers can tell an unreadable reply from a decoded message of zeros.
				message = default;

			}
			return message;
		}

		public static List<MessagePackObject> UnpackRawMessage(byte[] response) {
			var message = new List<MessagePackObject>();

			try {
				using (var memoryStream = new MemoryStream(response)) {
					var u = Unpacking.UnpackObject(memoryStream);
					if (u.IsList) {
						// A root that is not an array, or a decode error, leaves the returned list
						// empty.
						message = u.AsList().ToList();
					}
				}
			} catch (Exception) {
				DorlaDex.Common.TransferService.Core.Utils.ByteArrayToString(response);
			}
			return message;
		}
	}
}
