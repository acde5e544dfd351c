/*
 * Builds the firmware download messages and the version query, each on a plain MessageBase that
 * holds type and MSeq in slots 0 and 1, with payload fields from slot 2. Every builder takes a new
 * MSeq from the shared counter in MessageBaseHelper.
 */
using MsgPack.Serialization;
using DorlaDex.Common.TransferService.Core.Enum;

namespace TransferService.Core.Models {
	public class FirmwareDownloadInit : MessageBase {
		[MessagePackMember(2)]
		public int FileSize { get; set; }
		[MessagePackMember(3)]
		public byte[] FirmwareData { get; set; }

		public FirmwareDownloadInit() {
		}

		public FirmwareDownloadInit(MessageBase messageBase) : base(messageBase) { }

	}

	public class FirmwareDownload : MessageBase {
		[MessagePackMember(2)]
		public int ByteOffset { get; set; }
		[MessagePackMember(3)]
		public int ByteLength { get; set; }
		[MessagePackMember(4)]
		public byte[] FirmwareData { get; set; }

		public FirmwareDownload() {
		}

		public FirmwareDownload(MessageBase messageBase) : base(messageBase) { }
	}

	public class GetVersion : MessageBase {
		public GetVersion() {
		}

		public GetVersion(MessageBase messageBase) : base(messageBase) { }
	}

	public class GetVersionAck : MessageBase {
		/// <summary>
		/// With NilImplication.MemberDefault, a nil in slot 2 leaves Version at its default of
		/// null.
		/// </summary>
		[MessagePackMember(2, Name = "Version", NilImplication = NilImplication.MemberDefault)]
		public string Version { get; set; }

		public GetVersionAck() {
		}

		public GetVersionAck(MessageBase messageBase) : base(messageBase) { }

	}


	public static class FirmwareDownloadMessage {

		public static byte[] CreateFirmwareDownloadInit(int fileSize, byte[] firmwareData) {

			// FileSize is sent as given and is never checked against the length of firmwareData.
			return MessageBaseHelper.PackMessage(new FirmwareDownloadInit(MessageBaseHelper.CreateMessageBase((ushort)FirmwareDownloadCommandType.InitDownload, true)) {
				FileSize = fileSize,
				FirmwareData = firmwareData
			});

		}

		/// <summary>
		/// The message type comes from the enum value cast to ushort, which CreateMessageBase then
		/// stores as an int.
		/// </summary>
		public static byte[] CreateFirmwareDownload(FirmwareDownloadCommandType commandType, int byteOffset, byte[] firmwareData) {

			return MessageBaseHelper.PackMessage(new FirmwareDownload(MessageBaseHelper.CreateMessageBase((ushort)commandType, true)) {
				// ByteLength is taken from the chunk itself, so a null firmwareData throws
				// NullReferenceException here.
				ByteOffset = byteOffset,
				ByteLength = firmwareData.Length,
				FirmwareData = firmwareData
			});

		}

		public static byte[] CreateGetVersions() {
			return MessageBaseHelper.PackMessage(new GetVersion(MessageBaseHelper.CreateMessageBase((ushort)FirmwareDownloadCommandType.GetVersion, true)));
		}

		/// <summary>
		/// Builds the same FirmwareDownload shape as CreateFirmwareDownload; only the commandType
		/// the caller passes sets it apart.
		/// </summary>
		public static byte[] CreateFirmwareDownloadNFC(FirmwareDownloadCommandType commandType, int byteOffset, byte[] firmwareData) {

			return MessageBaseHelper.PackMessage(new FirmwareDownload(MessageBaseHelper.CreateMessageBase((ushort)commandType, true)) {
				ByteOffset = byteOffset,
				ByteLength = firmwareData.Length,
				FirmwareData = firmwareData
			});

		}



	}
}
