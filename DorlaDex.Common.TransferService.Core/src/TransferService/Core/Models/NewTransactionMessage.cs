/*
 * Defines the transaction-numbered messages for state queries, device activation and stored login
 * credentials, all sharing the type, MSeq and TSeq slots 0 to 2 from TransactionMessageBase. Most
 * exchanges come in four shapes: a host request, the terminal's Ack, the terminal's Response and
 * the host's ResponseAck. Each answer carries the numbers of the message it answers. The Ack and
 * Response classes keep public parameterless constructors, so MessageBaseHelper.UnpackMessage can
 * return an empty instance when decoding fails. Passwords are carried only in the byte-array
 * EncryptedPassword fields.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models {
	/// <summary>
	/// Has no payload of its own, so it packs as just the three header slots;
	/// DemoMessage.CreateGetTransactionState sends it.
	/// </summary>
	public class GetTransactionState : TransactionMessageBase {
		public GetTransactionState() { }
		public GetTransactionState(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// Status, Online and Progress follow the header in slots 3 to 5; a nil in any of them leaves
	/// it at 0.
	/// </summary>
	public class GetTransactionStateAck : TransactionMessageBase {
		[MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
		public int Status { get; set; }
		[MessagePackMember(4, Name = "Online", NilImplication = NilImplication.MemberDefault)]
		public int Online { get; set; }
		[MessagePackMember(5, Name = "Progress", NilImplication = NilImplication.MemberDefault)]
		public int Progress { get; set; }
		public GetTransactionStateAck() { }
		public GetTransactionStateAck(TransactionMessageBase messageBase) : base(messageBase) { }

	}

	/// <summary>
	/// Like GetTransactionState, the activation request carries only the header.
	/// </summary>
	public class DeviceActivation : TransactionMessageBase {
		public DeviceActivation() { }
		public DeviceActivation(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// DeviceActivationAck, DeviceActivationResponse and DeviceActivationResponseAck each hold only
	/// Status at slot 3, so on the wire they differ only by message type.
	/// </summary>
	public class DeviceActivationAck : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }
		public DeviceActivationAck() { }
		public DeviceActivationAck(TransactionMessageBase messageBase) : base(messageBase) { }
	}


	public class DeviceActivationResponse : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }
		public DeviceActivationResponse() { }
		public DeviceActivationResponse(TransactionMessageBase messageBase) : base(messageBase) { }
	}
	public class DeviceActivationResponseAck : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }
		public DeviceActivationResponseAck() { }
		public DeviceActivationResponseAck(TransactionMessageBase messageBase) : base(messageBase) { }
	}


	#region Windows

	/// <summary>
	/// PublicKey, ResourceURI and LastLogonAttempt sit in slots 3 to 5, and nil values decode to
	/// null.
	/// </summary>
	public class GetWindowsCredentials : TransactionMessageBase {
		[MessagePackMember(3, Name = "PublicKey", NilImplication = NilImplication.MemberDefault)]
		public byte[] PublicKey { get; set; }
		[MessagePackMember(4, Name = "ResourceURI", NilImplication = NilImplication.MemberDefault)]
		public string ResourceURI { get; set; }
		[MessagePackMember(5, Name = "LastLogonAttempt", NilImplication = NilImplication.MemberDefault)]
		public string LastLogonAttempt { get; set; }
		public GetWindowsCredentials() { }
		public GetWindowsCredentials(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// Has the same layout as GetWindowsCredentials but without LastLogonAttempt, so it packs one
	/// element fewer.
	/// </summary>
	public class GetOfflineWindowsCredentials : TransactionMessageBase {
		[MessagePackMember(3, Name = "PublicKey", NilImplication = NilImplication.MemberDefault)]
		public byte[] PublicKey { get; set; }
		[MessagePackMember(4, Name = "ResourceURI", NilImplication = NilImplication.MemberDefault)]
		public string ResourceURI { get; set; }

		public GetOfflineWindowsCredentials() { }
		public GetOfflineWindowsCredentials(TransactionMessageBase messageBase) : base(messageBase) { }

	}


	public class GetWindowsCredentialsAck : TransactionMessageBase {
		[MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
		public int Status { get; set; }
		public GetWindowsCredentialsAck() { }
		public GetWindowsCredentialsAck(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// Status is at slot 3 and the EncryptedPassword bytes at slot 4; a nil password decodes to
	/// null.
	/// </summary>
	public class GetWindowsCredentialsResponse : TransactionMessageBase {
		[MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
		public int Status { get; set; }
		[MessagePackMember(4, Name = "EncryptedPassword", NilImplication = NilImplication.MemberDefault)]
		public byte[] EncryptedPassword { get; set; }
		public GetWindowsCredentialsResponse() { }
		public GetWindowsCredentialsResponse(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	public class GetWindowsCredentialsResponseAck : TransactionMessageBase {
		[MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
		public int Status { get; set; }
		public GetWindowsCredentialsResponseAck() { }
		public GetWindowsCredentialsResponseAck(TransactionMessageBase messageBase) : base(messageBase) { }

	}




	/// <summary>
	/// ResourceURI comes at slot 3 and EncryptedPassword at slot 4, both set without Name or
	/// NilImplication options.
	/// </summary>
	public class SetWindowsCredentials : TransactionMessageBase {
		[MessagePackMember(3)]
		public string ResourceURI { get; set; }
		[MessagePackMember(4)]
		public byte[] EncryptedPassword { get; set; }

		public SetWindowsCredentials() { }
		public SetWindowsCredentials(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// SetWindowsCredentialsAck and SetWindowsCredentialsResponse both hold only Status at slot 3,
	/// so on the wire they differ only by message type.
	/// </summary>
	public class SetWindowsCredentialsAck : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }

		public SetWindowsCredentialsAck() { }
		public SetWindowsCredentialsAck(TransactionMessageBase messageBase) : base(messageBase) { }
	}
	public class SetWindowsCredentialsResponse : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }

		public SetWindowsCredentialsResponse() { }
		public SetWindowsCredentialsResponse(TransactionMessageBase messageBase) : base(messageBase) { }
	}
	#endregion
}
