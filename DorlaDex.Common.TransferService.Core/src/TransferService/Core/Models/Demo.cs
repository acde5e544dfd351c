/*
 * Defines the demo PIN-entry and tap-and-PIN messages and a static builder that turns them into
 * MessagePack bytes. Each message class extends TransactionMessageBase, so slots 0 to 2 hold the
 * type code, MSeq and TSeq, and its own fields start at slot 3. A builder gets a header from
 * MessageBaseHelper, which advances the shared static sequence counters only when asked. It copies
 * that header into the concrete message through its copy constructor, sets the fields, logs
 * through the optional Logger and packs the result. Requests draw fresh sequence numbers, acks
 * echo the numbers of the message they answer, and a cancel draws a new MSeq but names an existing
 * TSeq.
 */
using MsgPack.Serialization;
using DorlaDex.Common.Utilities;
using TransferService.Core.Enum;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Carries the prompt text in slot 3, after the three header slots. The constructor that takes
    /// a TransactionMessageBase copies MessageType, MSeq and TSeq from a header built by
    /// MessageBaseHelper.
    /// </summary>
    public class GetDemoPin : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public string Prompt { get; set; }

        public GetDemoPin()
        {
        }

        public GetDemoPin(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class GetDemoPinAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public GetDemoPinAck()
        {
        }

        public GetDemoPinAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public class GetDemoPinResponse : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public GetDemoPinResponse()
        {
        }

        public GetDemoPinResponse(TransactionMessageBase messageBase) : base(messageBase)
        {
        }

    }

    public class GetDemoPinResponseAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public GetDemoPinResponseAck()
        {
        }

        public GetDemoPinResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// Prompt is in slot 3 and the unsigned Amount in slot 4. CreateTapAndPin fills both from its
    /// arguments without changing them.
    /// </summary>
    public class TapAndPinDemo : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public string Prompt { get; set; }

        [MessagePackMember(4)]
        public uint Amount { get; set; }

        public TapAndPinDemo()
        {
        }

        public TapAndPinDemo(TransactionMessageBase messageBase) : base(messageBase)
        {
        }

    }

    public class TapAndPinDemoAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public TapAndPinDemoAck()
        {
        }

        public TapAndPinDemoAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    /// <summary>
    /// Status, CardScheme and Card sit in slots 3 to 5. A packed reply is read into them by array
    /// position, so the slot ids must match what the peer sends.
    /// </summary>
    public class TapAndPinDemoResponse : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        [MessagePackMember(4)]
        public string CardScheme { get; set; }

        [MessagePackMember(5)]
        public string Card { get; set; }

        public TapAndPinDemoResponse()
        {
        }

        public TapAndPinDemoResponse(TransactionMessageBase messageBase) : base(messageBase)
        {
        }

    }

    public class TapAndPinDemoResponseAck : TransactionMessageBase
    {
        [MessagePackMember(3)]
        public int Status { get; set; }

        public TapAndPinDemoResponseAck()
        {
        }

        public TapAndPinDemoResponseAck(TransactionMessageBase messageBase) : base(messageBase)
        {
        }
    }

    public static class DemoMessage
    {
        /// <summary>
        /// Optional sink. Each use goes through ?., so the builders still pack and return bytes
        /// when it is left null.
        /// </summary>
        public static ILogger Logger;

        public static byte[] CreateGetTransactionState()
        {
            // Passing true twice advances both shared counters, so this query starts a fresh
            // message and transaction. For example, with the counters at 4 and 2 it carries MSeq 5
            // and TSeq 3.
            var transactionMessageBase = MessageBaseHelper.CreateTransactionMessageBase((int)DemoMessageType.GetTransactionState, true, true);
            var request = new GetTransactionState(transactionMessageBase);

            Logger?.Info($"SEND Get Demo Transaction State MSGID: {transactionMessageBase.MessageType} MSEQ: {transactionMessageBase.MSeq} TSEQ: {transactionMessageBase.TSeq}");

            return MessageBaseHelper.PackMessage(request);
        }

        public static byte[] CreateGetPin(string prompt)
        {
            Logger?.Info("CreateGetDemoPin");

            // Both counters advance, so each PIN request opens its own transaction number.
            var transactionMessageBase = MessageBaseHelper.CreateTransactionMessageBase((int)DemoMessageType.GetPin, true, true);

            var request = new GetDemoPin(transactionMessageBase)
            {
                Prompt = prompt,
            };

            Logger?.Info($"SEND Get Demo Pin MSGID: {transactionMessageBase.MessageType} MSEQ: {transactionMessageBase.MSeq} TSEQ: {request.TSeq} Prompt: {prompt}");

            return MessageBaseHelper.PackMessage(request);
        }

        public static byte[] CreateGetPinResponseAck(int mseq, int tseq, int status)
        {
            // Neither counter advances, and the header supplies only the type code. The MSeq and
            // TSeq of the response being acknowledged are then written over it, so the ack carries
            // the numbers of that response and the counters stay where they were.
            var transactionMessageBase = MessageBaseHelper.CreateTransactionMessageBase((int)DemoMessageType.GetPinResponseAck, false, false);

            var request = new GetDemoPinResponseAck(transactionMessageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status,
            };

            Logger?.Info($"SEND Get Demo Pin ACK MSGID: {transactionMessageBase.MessageType} MSEQ: {request.MSeq} TSEQ: {request.TSeq} Status: {request.Status}");

            return MessageBaseHelper.PackMessage(request);
        }

        public static byte[] CreateTapAndPin(string prompt, uint amount)
        {
            Logger?.Info("CreateTapAndPin");

            // A new transaction: both MSeq and TSeq are drawn from the shared counters before the
            // prompt and amount are set.
            var transactionMessageBase = MessageBaseHelper.CreateTransactionMessageBase((int)DemoMessageType.TapAndPin, true, true);

            var request = new TapAndPinDemo(transactionMessageBase)
            {
                Prompt = prompt,
                Amount = amount,
            };

            Logger?.Info($"SEND Financial Transaction Demo MSGID: {transactionMessageBase.MessageType} MSEQ: {transactionMessageBase.MSeq} TSEQ: {request.TSeq} Prompt: {prompt} Amount: {amount}");

            return MessageBaseHelper.PackMessage(request);
        }

        public static byte[] CreateTapAndPinResponseAck(int mseq, int tseq, int status)
        {
            // Same pattern as CreateGetPinResponseAck: the counters are left untouched, and the
            // caller's sequence numbers and status are echoed.
            var transactionMessageBase = MessageBaseHelper.CreateTransactionMessageBase((int)DemoMessageType.TapAndPinResponseAck, false, false);

            var request = new TapAndPinDemoResponseAck(transactionMessageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status,
            };

            Logger?.Info($"SEND Financial Transaction Demo ACK MSGID: {transactionMessageBase.MessageType} MSEQ: {request.MSeq} TSEQ: {request.TSeq} Status: {request.Status}");

            return MessageBaseHelper.PackMessage(request);
        }

        public static byte[] CreateCancelTransaction(int tseq)
        {
            // MSeq advances, but TSeq is not drawn from the counter. It stays 0 until the
            // initializer sets it to the caller's tseq, so the cancel names an existing
            // transaction instead of starting one.
            var transactionMessageBase = MessageBaseHelper.CreateTransactionMessageBase((int)DemoMessageType.CancelTransaction, true, false);

            var request = new CancelTransaction(transactionMessageBase)
            {
                TSeq = tseq,
            };

            Logger?.Info($"SEND Cancel Demo Transaction MSGID: {transactionMessageBase.MessageType} MSEQ: {transactionMessageBase.MSeq} TSEQ: {request.TSeq}");

            return MessageBaseHelper.PackMessage(request);
        }
    }
}
