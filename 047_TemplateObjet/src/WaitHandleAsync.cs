using System;
using System.Threading;
using System.Threading.Tasks;

namespace TemplateObjet
{
    /// <summary>
    /// Attente d'un WaitHandle sans bloquer de thread.
    /// </summary>
    public static class WaitHandleAsync
    {
        /// <summary>
        /// True when the handle is signalled, false when the time runs out; cancelling faults the
        /// task with TaskCanceledException.
        /// </summary>
        public static Task<bool> WaitOneAsync(WaitHandle handle, int millisecondsTimeout, CancellationToken cancellationToken)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            RegisteredWaitHandle registered = ThreadPool.RegisterWaitForSingleObject(handle,
                (state, timedOut) => done.TrySetResult(!timedOut), null, millisecondsTimeout, true);
            CancellationTokenRegistration cancel = cancellationToken.Register(() => done.TrySetCanceled());
            done.Task.ContinueWith(t =>
            {
                registered.Unregister(null);
                cancel.Dispose();
            }, TaskContinuationOptions.ExecuteSynchronously);
            return done.Task;
        }

        public static Task<bool> WaitOneAsync(WaitHandle handle, CancellationToken cancellationToken)
        {
            return WaitOneAsync(handle, Timeout.Infinite, cancellationToken);
        }
    }
}
