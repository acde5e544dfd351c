// Stand-in for the GrpcDotNetNamedPipes library (not served here): a gRPC server and channel for
// unary calls over a local named pipe (a Unix domain socket off Windows). One call a connection:
// the client writes the method's full name and the request, the server answers with a status code,
// a detail text and the response. Each part is framed by NamedPipeFrames.
using System.IO.Pipes;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeServerOptions
    {
    }

    public class NamedPipeServer : IDisposable
    {
        private readonly string pipeName;
        private readonly UnaryBinder binder = new UnaryBinder();
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        public NamedPipeServer(string pipeName, NamedPipeServerOptions options)
        {
            this.pipeName = pipeName;
        }

        /// <summary>
        /// Collects the unary handlers of the services bound to it.
        /// </summary>
        public ServiceBinderBase ServiceBinder => binder;

        public void Start()
        {
            Task.Run(AcceptLoop);
        }

        public void Kill()
        {
            cancellation.Cancel();
        }

        public void Dispose()
        {
            Kill();
        }

        private async Task AcceptLoop()
        {
            while (!cancellation.IsCancellationRequested)
            {
                var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }

                _ = Task.Run(() => Serve(pipe));
            }
        }

        private async Task Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                var methodName = NamedPipeFrames.ToText(await NamedPipeFrames.ReadAsync(pipe));
                var request = await NamedPipeFrames.ReadAsync(pipe);
                var status = Status.DefaultSuccess;
                byte[] response = new byte[0];
                if (!binder.Handlers.TryGetValue(methodName ?? string.Empty, out var handler))
                {
                    status = new Status(StatusCode.Unimplemented, $"Method {methodName} is not served here");
                }
                else
                {
                    try
                    {
                        response = await handler(request, new PipeCallContext(methodName, cancellation.Token));
                    }
                    catch (RpcException ex)
                    {
                        status = ex.Status;
                    }
                    catch (Exception ex)
                    {
                        status = new Status(StatusCode.Unknown, ex.Message);
                    }
                }

                await NamedPipeFrames.WriteAsync(pipe, BitConverter.GetBytes((int)status.StatusCode));
                await NamedPipeFrames.WriteAsync(pipe, NamedPipeFrames.ToBytes(status.Detail));
                await NamedPipeFrames.WriteAsync(pipe, response);
            }
        }

        private class UnaryBinder : ServiceBinderBase
        {
            public Dictionary<string, Func<byte[], ServerCallContext, Task<byte[]>>> Handlers { get; } = new Dictionary<string, Func<byte[], ServerCallContext, Task<byte[]>>>();

            /// <summary>
            /// Only unary methods are bound here; GrpcDotNetNamedPipes serves streaming methods
            /// too, and the other ServiceBinderBase overloads, not overridden, throw.
            /// </summary>
            public override void AddMethod<TRequest, TResponse>(Method<TRequest, TResponse> method, UnaryServerMethod<TRequest, TResponse> handler)
            {
                Handlers[method.FullName] = async (request, context) =>
                    NamedPipeMarshalling.Serialize(method.ResponseMarshaller, await handler(NamedPipeMarshalling.Deserialize(method.RequestMarshaller, request), context));
            }
        }

        private class PipeCallContext : ServerCallContext
        {
            private readonly string method;
            private readonly CancellationToken cancellationToken;

            public PipeCallContext(string method, CancellationToken cancellationToken)
            {
                this.method = method;
                this.cancellationToken = cancellationToken;
            }

            protected override string MethodCore => method;
            protected override string HostCore => "localhost";
            protected override string PeerCore => "pipe";
            /// <summary>
            /// The deadline never expires and the request headers are always empty here, whatever
            /// the client sent; the library passes the client's deadline and headers to the
            /// handler.
            /// </summary>
            protected override DateTime DeadlineCore => DateTime.MaxValue;
            protected override Metadata RequestHeadersCore => new Metadata();
            protected override CancellationToken CancellationTokenCore => cancellationToken;
            protected override Metadata ResponseTrailersCore { get; } = new Metadata();
            protected override Status StatusCore { get; set; }
            protected override WriteOptions WriteOptionsCore { get; set; }
            protected override AuthContext AuthContextCore => new AuthContext(null, new Dictionary<string, List<AuthProperty>>());

            protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions options)
            {
                throw new NotSupportedException();
            }

            protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders)
            {
                return Task.CompletedTask;
            }
        }
    }
}
