// Stand-in for WinRT's Windows.Foundation (async operation, typed event handler, deferral) and the
// System.WindowsRuntimeSystemExtensions AsTask/GetAwaiter extensions: the operation wraps a Task.
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    /// <summary>
    /// Unlike WinRT's interface, this one offers only a Task, with no Status, Completed handler or
    /// GetResults.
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

        public static AsyncOperation<TResult> From(TResult result)
        {
            return new AsyncOperation<TResult>(System.Threading.Tasks.Task.FromResult(result));
        }
    }

    /// <summary>Completes a deferred event when disposed.</summary>
    public sealed class Deferral : System.IDisposable
    {
        private readonly System.Action _completed;

        internal Deferral(System.Action completed)
        {
            _completed = completed;
        }

        public void Complete()
        {
            _completed?.Invoke();
        }

        public void Dispose()
        {
            Complete();
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Threading.Tasks.Task<TResult> AsTask<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> operation)
        {
            return operation.Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this global::Windows.Foundation.IAsyncOperation<TResult> operation)
        {
            return operation.Task.GetAwaiter();
        }
    }
}
