/*
 * Carries one companion request per call over a local named pipe, framed by DevicePipeProtocol,
 * and turns every failure into a default result. SendAsync holds the gate for the whole round
 * trip, asks EnsureConnectedAsync to reuse or open the pipe, writes one request frame and reads
 * one reply frame. The pipe, the backoff deadline and the backoff length are shared state.
 * EnsureConnectedAsync sets the deadline when a connect fails and clears it on the first success
 * after that. DropConnection is the only place the pipe is disposed and cleared; a pipe that
 * failed to connect is disposed where it failed.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SerenityCompanion.Models.Pipe;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.SerenityCompanion
{
    /// <summary>
    /// Client of the companion's device pipe. Calls are serialized on one gate, so
    /// the pipe carries one round trip at a time. Every failure is logged and yields
    /// the default result, so the caller falls back to HTTP for that call. A client
    /// the companion refuses uses HTTP for the life of the process, and an
    /// unreachable pipe is retried after a growing backoff.
    /// </summary>
    public class DevicePipeClient : IDisposable
    {
        private readonly ILogger Logger;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private NamedPipeClientStream pipe;
        private bool disposed;
        /// <summary>
        /// UTC tick count before which calls skip the pipe; zero means no backoff. Volatile access
        /// lets InConnectBackoff read it without holding the gate.
        /// </summary>
        private long retryConnectAtTicks;
        /// <summary>
        /// Zero until a connect fails. A nonzero value is how EnsureConnectedAsync knows the next
        /// success is a reconnect worth logging and resetting.
        /// </summary>
        private int connectBackoffSeconds;
        private const int ConnectBackoffFirstSeconds = 5;
        private const int ConnectBackoffMaxSeconds = 60;

        /// <summary>
        /// Set false once the companion refuses this client; from then on every call
        /// returns the default result at once.
        /// </summary>
        public bool PipeAvailable { get; private set; } = true;
        private bool InConnectBackoff => DateTime.UtcNow.Ticks < Volatile.Read(ref retryConnectAtTicks);

        public int ConnectTimeoutMs { get; set; } = 2000;

        public DevicePipeClient(ILogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Sends one operation and returns the companion's reply body converted to
        /// TReply, or default(TReply) when the pipe is unavailable or any stage
        /// fails. Calls are serialized on this instance's gate.
        /// </summary>
        public async Task<TReply> SendAsync<TRequest, TReply>(string action, TRequest request)
        {
            // Checked before the gate, so a refused or backing-off client returns at once instead
            // of queuing behind a round trip already in flight.
            if (!PipeAvailable || disposed || InConnectBackoff) return default(TReply);
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                // Checked again under the gate, so a call queued while the client was disposed or
                // refused does not open a new pipe.
                if (!PipeAvailable || disposed || !await EnsureConnectedAsync().ConfigureAwait(false)) return default(TReply);
                // The request is serialized twice: body holds it as a JSON string inside the outer
                // envelope, not as a nested object.
                string bodyJson = JsonConvert.SerializeObject(new DevicePipeRequest
                {
                    action = action,
                    body = JsonConvert.SerializeObject(request)
                });
                await DevicePipeProtocol.WriteFrameAsync(pipe, DevicePipeProtocol.ToBytes(bodyJson), CancellationToken.None).ConfigureAwait(false);
                byte[] replyBytes = await DevicePipeProtocol.ReadFrameAsync(pipe, CancellationToken.None).ConfigureAwait(false);
                // A null frame is treated as a broken stream. Dropping it makes the next call
                // reconnect instead of reading from a half-consumed pipe.
                if (replyBytes == null) { DropConnection(); return default(TReply); }
                DevicePipeReply reply = JsonConvert.DeserializeObject<DevicePipeReply>(DevicePipeProtocol.FromBytes(replyBytes));
                if (reply == null) { DropConnection(); return default(TReply); }
                if (!reply.ok)
                {
                    // Only the exact ordinal text refused disables the pipe. Any other error keeps
                    // the connection open and falls back for this call only.
                    if (string.Equals(reply.error, "refused", StringComparison.Ordinal))
                    {
                        Logger?.Info("DevicePipe refused this client, using HTTP for the life of the process");
                        PipeAvailable = false;
                        DropConnection();
                    }
                    else
                        Logger?.Debug($"DevicePipe action '{action}' not served: {reply.error}");
                    return default(TReply);
                }
                // An ok reply with a null body is deserialized from an empty string, which
                // Newtonsoft returns as default(TReply), so the caller still falls back.
                return JsonConvert.DeserializeObject<TReply>(reply.body ?? string.Empty);
            }
            catch (Exception ex)
            {
                Logger?.Info($"DevicePipe action '{action}' failed, falling back: {ex.Message}");
                DropConnection();
                return default(TReply);
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task<bool> EnsureConnectedAsync()
        {
            if (pipe != null && pipe.IsConnected) return true;
            DropConnection();
            NamedPipeClientStream candidate = null;
            try
            {
                candidate = new NamedPipeClientStream(".", DevicePipeProtocol.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous, System.Security.Principal.TokenImpersonationLevel.Identification);
                await candidate.ConnectAsync(ConnectTimeoutMs).ConfigureAwait(false);
                pipe = candidate;
                if (connectBackoffSeconds != 0)
                {
                    Logger?.Info("DevicePipe reconnected");
                    connectBackoffSeconds = 0;
                    Volatile.Write(ref retryConnectAtTicks, 0);
                }
                return true;
            }
            catch (Exception ex)
            {
                candidate?.Dispose();
                // Backoff starts at 5 s, doubles and is capped at 60 s, so successive failures
                // wait 5, 10, 20, 40, 60, 60 seconds.
                connectBackoffSeconds = Math.Min(connectBackoffSeconds == 0 ? ConnectBackoffFirstSeconds : connectBackoffSeconds * 2, ConnectBackoffMaxSeconds);
                Volatile.Write(ref retryConnectAtTicks, DateTime.UtcNow.AddSeconds(connectBackoffSeconds).Ticks);
                Logger?.Info($"DevicePipe unreachable, using HTTP and retrying in {connectBackoffSeconds}s: {ex.Message}");
                return false;
            }
        }

        private void DropConnection()
        {
            try { pipe?.Dispose(); } catch (Exception) { }
            pipe = null;
        }

        public void Dispose()
        {
            disposed = true;
            DropConnection();
        }
    }
}
