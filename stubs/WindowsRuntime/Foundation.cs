// Stand-in for the Windows Runtime foundation types (Windows.Foundation) and the .NET interop
// helpers that bridge WinRT async operations and buffers (System.WindowsRuntimeSystemExtensions,
// System.Runtime.InteropServices.WindowsRuntime). Only the members the Bluetooth LE transport calls.
using System.Runtime.CompilerServices;
using Windows.Storage.Streams;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// An asynchronous WinRT operation: here a wrapper of a Task, awaitable directly.
    /// </summary>
    public interface IAsyncOperation<TResult>
    {
        Task<TResult> Task { get; }
    }

    internal class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        public AsyncOperation(Task<TResult> task)
        {
            Task = task;
        }

        public Task<TResult> Task { get; }

        public static IAsyncOperation<TResult> From(TResult result)
        {
            return new AsyncOperation<TResult>(System.Threading.Tasks.Task.FromResult(result));
        }
    }
}

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        /// <summary>
        /// The stand-in has no optional API, so every probe answers false.
        /// </summary>
        public static bool IsMethodPresent(string typeName, string methodName)
        {
            return false;
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> operation)
        {
            return operation.Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> operation)
        {
            return operation.Task.GetAwaiter();
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new global::Windows.Storage.Streams.Buffer(source);
        }
    }
}
