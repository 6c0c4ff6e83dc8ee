// Stand-in for the Windows Runtime's Windows.Foundation async and event types (not available
// off Windows): each async operation wraps a Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncAction
    {
        Task AsTask();
    }

    public interface IAsyncOperation<TResult>
    {
        Task<TResult> AsTask();
    }

    public interface IAsyncOperationWithProgress<TResult, TProgress>
    {
        Task<TResult> AsTask();
    }

    public struct Size
    {
        public Size(double _width, double _height)
        {
            Width = _width;
            Height = _height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double _x, double _y, double _width, double _height)
        {
            X = _x;
            Y = _y;
            Width = _width;
            Height = _height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    /// <summary>
    /// Turns a Task into the Windows Runtime async interfaces.
    /// </summary>
    public static class AsyncInfo
    {
        private sealed class Operation<TResult, TProgress> : IAsyncAction, IAsyncOperation<TResult>, IAsyncOperationWithProgress<TResult, TProgress>
        {
            private readonly Task<TResult> m_task;

            public Operation(Task<TResult> _task)
            {
                m_task = _task;
            }

            public Task<TResult> AsTask()
            {
                return m_task;
            }

            Task IAsyncAction.AsTask()
            {
                return m_task;
            }
        }

        public static IAsyncAction Run(Func<CancellationToken, Task> _taskProvider)
        {
            return new Operation<bool, int>(RunAction(_taskProvider));
        }

        public static IAsyncOperation<TResult> Run<TResult>(Func<CancellationToken, Task<TResult>> _taskProvider)
        {
            // The token passed to the provider is always CancellationToken.None and the stub has
            // no way to cancel the operation, so the provider never sees a cancellation; the real
            // AsyncInfo.Run passes a token that is signalled when the operation is cancelled.
            return new Operation<TResult, int>(_taskProvider(CancellationToken.None));
        }

        public static IAsyncOperationWithProgress<TResult, TProgress> Run<TResult, TProgress>(Func<CancellationToken, IProgress<TProgress>, Task<TResult>> _taskProvider)
        {
            // The fresh Progress<TProgress> is not connected to anything, so progress the provider
            // reports reaches no handler; on Windows these reports raise the operation's Progress
            // handler.
            return new Operation<TResult, TProgress>(_taskProvider(CancellationToken.None, new Progress<TProgress>()));
        }

        private static async Task<bool> RunAction(Func<CancellationToken, Task> _taskProvider)
        {
            await _taskProvider(CancellationToken.None);
            return true;
        }
    }
}

namespace System
{
    /// <summary>
    /// Makes the Windows Runtime async interfaces awaitable.
    /// </summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static TaskAwaiter GetAwaiter(this IAsyncAction _source)
        {
            return _source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> _source)
        {
            return _source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult, TProgress>(this IAsyncOperationWithProgress<TResult, TProgress> _source)
        {
            return _source.AsTask().GetAwaiter();
        }
    }
}
