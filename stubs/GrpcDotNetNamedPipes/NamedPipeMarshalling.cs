// Part of the GrpcDotNetNamedPipes stand-in: a method's marshallers used on plain byte arrays.
namespace GrpcDotNetNamedPipes
{
    /// <summary>
    /// Turns messages into bytes and back through a method's marshallers, contextual or plain.
    /// </summary>
    internal static class NamedPipeMarshalling
    {
        public static byte[] Serialize<T>(Grpc.Core.Marshaller<T> marshaller, T message)
        {
            var context = new PayloadSerializationContext();
            marshaller.ContextualSerializer(message, context);
            return context.Payload;
        }

        public static T Deserialize<T>(Grpc.Core.Marshaller<T> marshaller, byte[] payload)
        {
            return marshaller.ContextualDeserializer(new PayloadDeserializationContext(payload));
        }

        private class PayloadSerializationContext : Grpc.Core.SerializationContext
        {
            private System.Buffers.ArrayBufferWriter<byte> writer;

            public byte[] Payload { get; private set; }

            public override void Complete(byte[] payload)
            {
                Payload = payload;
            }

            public override System.Buffers.IBufferWriter<byte> GetBufferWriter()
            {
                return writer ??= new System.Buffers.ArrayBufferWriter<byte>();
            }

            public override void SetPayloadLength(int payloadLength)
            {
            }

            public override void Complete()
            {
                Payload = writer?.WrittenSpan.ToArray() ?? new byte[0];
            }
        }

        private class PayloadDeserializationContext : Grpc.Core.DeserializationContext
        {
            private readonly byte[] payload;

            public PayloadDeserializationContext(byte[] payload)
            {
                this.payload = payload;
            }

            public override int PayloadLength => payload.Length;

            public override byte[] PayloadAsNewBuffer()
            {
                return (byte[])payload.Clone();
            }

            public override System.Buffers.ReadOnlySequence<byte> PayloadAsReadOnlySequence()
            {
                return new System.Buffers.ReadOnlySequence<byte>(payload);
            }
        }
    }
}
