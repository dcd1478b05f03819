/*
 * Stand-in for the AsyncBridge library, which no registry serves here. It holds only what the
 * REST client calls: a scope whose Run hands a task's result to a callback, and whose Dispose
 * blocks until every task run in it has finished and its callback has run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AsyncBridge
{
    public static class AsyncHelper
    {
        public static AsyncWaitScope Wait
        {
            get { return new AsyncWaitScope(); }
        }
    }

    public sealed class AsyncWaitScope : IDisposable
    {
        private readonly List<Action> _callbacks = new List<Action>();

        public void Run<T>(Task<T> task, Action<T> callback)
        {
            _callbacks.Add(() => callback(task.GetAwaiter().GetResult()));
        }

        /// <summary>
        /// Waits for the tasks in the order they were run; a failed task throws its own exception.
        /// </summary>
        public void Dispose()
        {
            foreach (var callback in _callbacks)
            {
                callback();
            }
        }
    }
}
