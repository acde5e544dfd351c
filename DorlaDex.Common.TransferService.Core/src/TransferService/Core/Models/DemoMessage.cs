/*
 * Builds the demo PIN and tap-and-pay messages that the host exchanges with the terminal, and
 * packs them into MessagePack bytes. Each message class extends TransactionMessageBase, whose type
 * and two sequence numbers take member slots 0 to 2, so payload fields start at slot 3. Requests
 * that the host starts take fresh message and transaction numbers from the shared counters in
 * MessageBaseHelper. Acknowledgements of terminal responses draw no new numbers and echo the ones
 * the caller passes in. Every builder logs through the optional static Logger before packing.
 */
using MsgPack.Serialization;
using DorlaDex.Common.Utilities;
using DorlaDex.Common.TransferService.Core;
using DorlaDex.Common.TransferService.Core.Enum;

namespace TransferService.Core.Models {
	/// <summary>
	/// Prompt is packed at slot 3, right after the inherited TSeq, and is sent exactly as the
	/// caller gives it.
	/// </summary>
	public class GetDemoPin : TransactionMessageBase {
		[MessagePackMember(3)]
		public string Prompt { get; set; }

		public GetDemoPin() {
		}

		/// <summary>
		/// Copies MessageType, MSeq and TSeq from a base built by MessageBaseHelper, so the numbers
		/// drawn there carry into the packed message.
		/// </summary>
		public GetDemoPin(TransactionMessageBase messageBase) : base(messageBase) { }

	}

	/// <summary>
	/// GetDemoPinAck, GetDemoPinResponse and GetDemoPinResponseAck share one shape, a single int
	/// Status at slot 3, so on the wire they differ only by the message type in slot 0.
	/// </summary>
	public class GetDemoPinAck : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }

		public GetDemoPinAck() {
		}

		public GetDemoPinAck(TransactionMessageBase messageBase) : base(messageBase) { }

	}

	public class GetDemoPinResponse : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }

		public GetDemoPinResponse() {
		}

		public GetDemoPinResponse(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	public class GetDemoPinResponseAck : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }

		public GetDemoPinResponseAck() {
		}

		public GetDemoPinResponseAck(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// Amount is an unsigned int packed at slot 4 after Prompt; no unit or range check is applied
	/// to it here.
	/// </summary>
	public class TapAndPinDemo : TransactionMessageBase {
		[MessagePackMember(3)]
		public string Prompt { get; set; }
		[MessagePackMember(4)]
		public uint Amount { get; set; }

		public TapAndPinDemo() {
		}

		public TapAndPinDemo(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	public class TapAndPinDemoAck : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }
		public TapAndPinDemoAck() {
		}

		public TapAndPinDemoAck(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	/// <summary>
	/// Status is at slot 3, followed by CardScheme and Card as strings at slots 4 and 5.
	/// </summary>
	public class TapAndPinDemoResponse : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }
		[MessagePackMember(4)]
		public string CardScheme { get; set; }
		[MessagePackMember(5)]
		public string Card { get; set; }
		public TapAndPinDemoResponse() {
		}

		public TapAndPinDemoResponse(TransactionMessageBase messageBase) : base(messageBase) { }
	}

	public class TapAndPinDemoResponseAck : TransactionMessageBase {
		[MessagePackMember(3)]
		public int Status { get; set; }
		public TapAndPinDemoResponseAck() {
		}

		public TapAndPinDemoResponseAck(TransactionMessageBase messageBase) : base(messageBase) { }
	}




	public static class DemoMessage {

		/// <summary>
		/// Null until a caller assigns it; every builder calls it with ?. so logging is simply
		/// skipped while it is unset.
		/// </summary>
		public static ILogger Logger;
		public static byte[] CreateGetTransactionState() {
			// Draws both a new MSeq and a new TSeq, so each state query counts as a new
			// transaction; with the counters at 4 and 2, the message carries MSeq 5 and TSeq 3.
			TransactionMessageBase messageBase = MessageBaseHelper.CreateTransactionMessageBase(3000, true, true);
			GetTransactionState getTransactionState = new GetTransactionState(messageBase);
			Logger?.Info($"SEND Get Demo Transaction State MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {messageBase.TSeq}");
			return MessageBaseHelper.PackMessage(getTransactionState);
		}
		public static byte[] CreateGetPin(string prompt) {
			Logger?.Info("CreateGetDemoPin");
			// Increments both counters and starts a new transaction whose TSeq the caller must
			// keep to acknowledge the terminal's response or to cancel it.
			TransactionMessageBase messageBase = MessageBaseHelper.CreateTransactionMessageBase(3001, true, true);
			GetDemoPin getDemoPin = new GetDemoPin(messageBase) {
				Prompt = prompt
			};
			Logger?.Info($"SEND Get Demo Pin MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getDemoPin.TSeq} Prompt: {prompt}");
			return MessageBaseHelper.PackMessage(getDemoPin);
		}

		public static byte[] CreateGetPinResponseAck(int mseq, int tseq, int status) {
			// No counter is touched here; the initializer below sets MSeq and TSeq to the values
			// the caller read from the terminal's response, so the ack matches the message it
			// answers.
			TransactionMessageBase messageBase = MessageBaseHelper.CreateTransactionMessageBase(3111, false, false);
			GetDemoPinResponseAck getDemoPinAck = new GetDemoPinResponseAck(messageBase) {
				MSeq = mseq,
				TSeq = tseq,
				Status = status
			};
			Logger?.Info($"SEND Get Demo Pin ACK MSGID: {messageBase.MessageType} MSEQ: {getDemoPinAck.MSeq} TSEQ: {getDemoPinAck.TSeq} Status: {getDemoPinAck.Status}");
			return MessageBaseHelper.PackMessage(getDemoPinAck);
		}

		/// <summary>
		/// Packs Prompt and Amount unchanged and draws a new message and transaction number, just
		/// as a PIN request does.
		/// </summary>
		public static byte[] CreateTapAndPin(string prompt, uint amount) {
			Logger?.Info("CreateTapAndPin");
			TransactionMessageBase messageBase = MessageBaseHelper.CreateTransactionMessageBase(3002, true, true);
			TapAndPinDemo tapAndPinDemo = new TapAndPinDemo(messageBase) {
				Prompt = prompt,
				Amount = amount
			};
			Logger?.Info($"SEND Financial Transaction Demo MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {tapAndPinDemo.TSeq} Prompt: {prompt} Amount: {amount}");
			return MessageBaseHelper.PackMessage(tapAndPinDemo);
		}

		public static byte[] CreateTapAndPinResponseAck(int mseq, int tseq, int status) {
			// As with the PIN ack, the sequence numbers come only from the caller, and the shared
			// counters stay unchanged.
			TransactionMessageBase messageBase = MessageBaseHelper.CreateTransactionMessageBase(3112, false, false);
			TapAndPinDemoResponseAck tapAndPinDemoResponseAck = new TapAndPinDemoResponseAck(messageBase) {
				MSeq = mseq,
				TSeq = tseq,
				Status = status
			};
			Logger?.Info($"SEND Financial Transaction Demo ACK MSGID: {messageBase.MessageType} MSEQ: {tapAndPinDemoResponseAck.MSeq} TSEQ: {tapAndPinDemoResponseAck.TSeq} Status: {tapAndPinDemoResponseAck.Status}");
			return MessageBaseHelper.PackMessage(tapAndPinDemoResponseAck);
		}
		public static byte[] CreateCancelTransaction(int tseq) {
			// Takes a new MSeq for the cancel message itself but no new TSeq; the TSeq set below
			// names the running transaction to cancel.
			TransactionMessageBase messageBase = MessageBaseHelper.CreateTransactionMessageBase(3900, true, false);
			CancelTransaction cancelTransaction = new CancelTransaction(messageBase) {
				TSeq = tseq
			};
			Logger?.Info($"SEND Cancel Demo Transaction MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {cancelTransaction.TSeq}");
			return MessageBaseHelper.PackMessage(cancelTransaction);
		}
	}
}
