// Stand-in for the GrpcDotNetNamedPipes library (not served here): the client side, a CallInvoker
// whose unary calls reach a NamedPipeServer on the named pipe.
using System.IO.Pipes;
using System.Security.Principal;
using Grpc.Core;

namespace GrpcDotNetNamedPipes
{
    public class NamedPipeChannelOptions
    {
        public bool CurrentUserOnly { get; set; }

        public TokenImpersonationLevel ImpersonationLevel { get; set; }

        /// <summary>
        /// Milliseconds to wait for the server to accept the connection.
        /// </summary>
        public int ConnectionTimeout { get; set; } = -1;
    }

    public class NamedPipeChannel : CallInvoker
    {
        private readonly string serverName;
        private readonly string pipeName;
        private readonly NamedPipeChannelOptions options;

        public NamedPipeChannel(string serverName, string pipeName, NamedPipeChannelOptions options)
        {
            this.serverName = serverName;
            this.pipeName = pipeName;
            this.options = options;
        }

        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            return CallAsync(method, options, request).GetAwaiter().GetResult();
        }

        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            var call = CallAsync(method, options, request);
            return new AsyncUnaryCall<TResponse>(call, Task.FromResult(new Metadata()), () => call.IsCompletedSuccessfully ? Status.DefaultSuccess : new Status(StatusCode.Unknown, ""), () => new Metadata(), () => { });
        }

        private async Task<TResponse> CallAsync<TRequest, TResponse>(Method<TRequest, TResponse> method, CallOptions callOptions, TRequest request)
        {
            using var pipe = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous, options.ImpersonationLevel);
            try
            {
                await pipe.ConnectAsync(options.ConnectionTimeout, callOptions.CancellationToken);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
                throw new RpcException(new Status(StatusCode.Unavailable, $"No server on pipe {pipeName}: {ex.Message}"));
            }

            await NamedPipeFrames.WriteAsync(pipe, NamedPipeFrames.ToBytes(method.FullName));
            await NamedPipeFrames.WriteAsync(pipe, NamedPipeMarshalling.Serialize(method.RequestMarshaller, request));
            var code = await NamedPipeFrames.ReadAsync(pipe);
            var detail = NamedPipeFrames.ToText(await NamedPipeFrames.ReadAsync(pipe));
            var response = await NamedPipeFrames.ReadAsync(pipe);
            if (code == null || response == null)
            {
                throw new RpcException(new Status(StatusCode.Unavailable, "The server closed the pipe"));
            }

            var status = new Status((StatusCode)BitConverter.ToInt32(code), detail);
            if (status.StatusCode != StatusCode.OK)
            {
                throw new RpcException(status);
            }

            return NamedPipeMarshalling.Deserialize(method.ResponseMarshaller, response);
        }

        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request)
        {
            throw new RpcException(new Status(StatusCode.Unimplemented, "Only unary calls are carried"));
        }

        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        {
            throw new RpcException(new Status(StatusCode.Unimplemented, "Only unary calls are carried"));
        }

        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options)
        {
            throw new RpcException(new Status(StatusCode.Unimplemented, "Only unary calls are carried"));
        }
    }
}
