/*
 * Builds key, certificate and device-control requests for the terminal, and defines the replies
 * read back from it. Each request wraps a MessageBase from MessageBaseHelper.CreateMessageBase, so
 * every call takes the next value of the shared MSeq counter and puts the type and MSeq in slots 0
 * and 1, with payload from slot 2. Requests with no payload pack the bare MessageBase as a
 * two-element array. The reply classes keep a public parameterless constructor, which
 * MessageBaseHelper.UnpackMessage needs to build an empty instance when decoding fails.
 */
using System.Security.Cryptography;

using MsgPack.Serialization;
using TransferService.Core.Enum;

namespace TransferService.Core.Models {
	/// <summary>
	/// Reply with Status at slot 2, a byte payload at slot 3 and a TSN string at slot 4.
	/// </summary>
	public class KeyLoadingMessageResponse : MessageBase {
		[MessagePackMember(2)]
		public int Status { get; set; }
		[MessagePackMember(3)]
		public byte[] Data { get; set; }
		[MessagePackMember(4)]
		public string TSN { get; set; }

		public KeyLoadingMessageResponse() {
		}
	}

	/// <summary>
	/// The request classes have only the copying constructor, so they are built through the helpers
	/// below. Keys go out as raw byte arrays, with no length or format check here.
	/// </summary>
	public class SetPEDECDSAKeysRequest : MessageBase {
		[MessagePackMember(2)]
		public byte[] PrivateKey { get; set; }
		[MessagePackMember(3)]
		public byte[] PublicKey { get; set; }

		public SetPEDECDSAKeysRequest() { }

		public SetPEDECDSAKeysRequest(MessageBase messageBase) : base(messageBase) { }
	}

	public class SetPEDKeySignatureRequest : MessageBase {
		[MessagePackMember(2)]
		public byte[] Signature { get; set; }


		public SetPEDKeySignatureRequest() { }

		public SetPEDKeySignatureRequest(MessageBase messageBase) : base(messageBase) { }
	}

	public class SetGatewayPulicKeyRequest : MessageBase {
		[MessagePackMember(2)]
		public byte[] PublicKey { get; set; }


		public SetGatewayPulicKeyRequest() { }

		public SetGatewayPulicKeyRequest(MessageBase messageBase) : base(messageBase) { }
	}

	public class SetManufacturePublicKeyRequest : MessageBase {
		[MessagePackMember(2)]
		public byte[] PublicKey { get; set; }


		public SetManufacturePublicKeyRequest() { }

		public SetManufacturePublicKeyRequest(MessageBase messageBase) : base(messageBase) { }
	}

	public class SetCertificateRequest : MessageBase {
		[MessagePackMember(2)]
		public string FileName { get; set; }
		[MessagePackMember(3)]
		public byte[] Certificate { get; set; }


		public SetCertificateRequest() { }

		public SetCertificateRequest(MessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// The date and time arrive already encoded as bytes; this class does no formatting.
	/// </summary>
	public class SetTerminalDateTimeRequest : MessageBase {
		[MessagePackMember(2)]
		public byte[] DateTime { get; set; }


		public SetTerminalDateTimeRequest() { }

		public SetTerminalDateTimeRequest(MessageBase messageBase) : base(messageBase) { }
	}

	public class CreatePowerOffTerminalRequest : MessageBase {
		[MessagePackMember(2)]
		public int Restart { get; set; }


		public CreatePowerOffTerminalRequest() { }

		public CreatePowerOffTerminalRequest(MessageBase messageBase) : base(messageBase) { }
	}

	public class SetPEDDesKeysRequest : MessageBase {
		[MessagePackMember(2)]
		public byte[] KekPart1 { get; set; }
		[MessagePackMember(3)]
		public byte[] KekPart2 { get; set; }
		[MessagePackMember(4)]
		public byte[] RNGKey { get; set; }
		[MessagePackMember(5)]
		public byte[] Rand { get; set; }


		public SetPEDDesKeysRequest() { }

		public SetPEDDesKeysRequest(MessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// Reply with Status at slot 2 and public key bytes at slot 3.
	/// </summary>
	public class GetTerminalPublicKeyResponse : MessageBase {
		[MessagePackMember(2)]
		public int Status { get; set; }
		[MessagePackMember(3)]
		public byte[] PublicKey { get; set; }

		public GetTerminalPublicKeyResponse() {
		}
	}


	public static class KeyLoadingMessage {


		/// <summary>
		/// Has no payload, so the packed message is the two-element array of type 1001 and the new
		/// MSeq.
		/// </summary>
		public static byte[] CreateGetSerialNumber() {


			return MessageBaseHelper.PackMessage(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.GetSerial, true)
				);
		}

		public static byte[] CreateSetPEDECDSAKeys(byte[] keyPrivate, byte[] keyPublic) {

			return MessageBaseHelper.PackMessage(new SetPEDECDSAKeysRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.SetPEDECDSAKeys, true)
				) {
				PrivateKey = keyPrivate,
				PublicKey = keyPublic,
			});
		}

		public static byte[] CreateGetTerminalPublicKey() {


			return MessageBaseHelper.PackMessage(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.GetTerminalPublicKey, true)
				);
		}


		public static byte[] CreateSetPEDECDSAKeySignature(byte[] signature) {

			return MessageBaseHelper.PackMessage(new SetPEDKeySignatureRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.SetPEDRCDSAKeySignature, true)
				) {
				Signature = signature
			});
		}

		/// <summary>
		/// Types 1015 and 1016 both use SetGatewayPulicKeyRequest, so the two messages differ on
		/// the wire only in slot 0.
		/// </summary>
		public static byte[] CreateSetGatewayPulicECDSAKey(byte[] keyPublic) {

			return MessageBaseHelper.PackMessage(new SetGatewayPulicKeyRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.SetGatewayPublicECDSAKey, true)
				) {
				PublicKey = keyPublic,
			});
		}

		public static byte[] CreateSetGatewayPulicECDSASigningKey(byte[] keyPublic) {

			return MessageBaseHelper.PackMessage(new SetGatewayPulicKeyRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.SetGatewayPublicECDSASigningKey, true)
				) {
				PublicKey = keyPublic,
			});
		}


		public static byte[] CreateSetManufacturePublicECDSAKey(byte[] keyPublic) {

			return MessageBaseHelper.PackMessage(new SetManufacturePublicKeyRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.SetManufacturePublicECDSAKey, true)
				) {
				PublicKey = keyPublic,
			});
		}

		/// <summary>
		/// The file name string goes in slot 2, ahead of the certificate bytes in slot 3.
		/// </summary>
		public static byte[] CreateSetCertificate(string fileName, byte[] certificateFile) {

			return MessageBaseHelper.PackMessage(new SetCertificateRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.StoreCertificate, true)
				) {
				FileName = fileName,
				Certificate = certificateFile,
			});
		}

		public static byte[] CreateSetTerminalDateTime(byte[] dateTimeBuffer) {

			return MessageBaseHelper.PackMessage(new SetTerminalDateTimeRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.SetTerminalDateTime, true)
				) {
				DateTime = dateTimeBuffer,
			});
		}

		/// <summary>
		/// Restart is sent as the caller's int; no value is checked or mapped here.
		/// </summary>
		public static byte[] CreatePowerOffTerminal(int restart) {

			return MessageBaseHelper.PackMessage(new CreatePowerOffTerminalRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.PowerOff, true)
				) {
				Restart = restart,
			});
		}

		/// <summary>
		/// This builder and the next two send header-only messages of types 1007, 1008 and 1009,
		/// each still taking a new MSeq.
		/// </summary>
		public static byte[] CreateGetSupportedMessagesList() {

			return MessageBaseHelper.PackMessage(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.GetSupportedMessagesList, true));

		}

		public static byte[] CreateLockDevice() {

			return MessageBaseHelper.PackMessage(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.LockDevice, true));

		}

		public static byte[] CreateGetFirmwareVersion() {

			return MessageBaseHelper.PackMessage(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.GetFirmwareVersion, true));

		}

		/// <summary>
		/// All four byte arrays are packed in parameter order into slots 2 to 5, with no length
		/// check.
		/// </summary>
		public static byte[] CreateSetPEDDesKeys(byte[] kekPart1, byte[] kekPart2, byte[] rngKey, byte[] rand) {

			return MessageBaseHelper.PackMessage(new SetPEDDesKeysRequest(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.SetTerminalDESKeys, true)
				) {
				KekPart1 = kekPart1,
				KekPart2 = kekPart2,
				RNGKey = rngKey,
				Rand = rand
			});
		}

		public static byte[] CreateGenTerminalKeys() {


			return MessageBaseHelper.PackMessage(
				MessageBaseHelper.CreateMessageBase((int)KeyLoadingMessageType.GenTerminalKeys, true)
				);
		}
	}
}
