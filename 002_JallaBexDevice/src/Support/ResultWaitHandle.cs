using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace JallaBex.Support
{
    /// <summary>
    /// A result that arrives later: completed once with a value, or empty; the first Set wins.
    /// </summary>
    public class ResultWaitHandle
    {
        private readonly TaskCompletionSource<object> completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

        protected Task<object> Task
        {
            get
            {
                return this.completion.Task;
            }
        }

        public void Set(object result)
        {
            this.completion.TrySetResult(result);
        }

        /// <summary>
        /// Completes the handle empty.
        /// </summary>
        public void Set()
        {
            this.Set(null);
        }

        /// <summary>
        /// Blocks until the handle is completed; null when it was completed empty.
        /// </summary>
        public object WaitForResult()
        {
            return this.Task.Result;
        }
    }

    /// <summary>
    /// A result of type T that can be blocked on or awaited; default when completed empty.
    /// </summary>
    public class ResultWaitHandle<T> : ResultWaitHandle
    {
        public new T WaitForResult()
        {
            return Cast(base.WaitForResult());
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return this.Task.ContinueWith(task => Cast(task.Result), TaskContinuationOptions.ExecuteSynchronously).GetAwaiter();
        }

        private static T Cast(object result)
        {
            return result is T value ? value : default(T);
        }
    }
}
