using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace MelroLor
{
    /// <summary>
    /// Lets code write `await syncContext` to go on running on that context.
    /// </summary>
    public static class SynchronizationContextExtensions
    {
        public static SynchronizationContextAwaiter GetAwaiter(this SynchronizationContext context)
        {
            return new SynchronizationContextAwaiter(context);
        }
    }

    public struct SynchronizationContextAwaiter : INotifyCompletion
    {
        private readonly SynchronizationContext context;

        public SynchronizationContextAwaiter(SynchronizationContext context)
        {
            this.context = context;
        }

        // Already there: go on without posting.
        public bool IsCompleted => context == null || context == SynchronizationContext.Current;

        public void OnCompleted(Action continuation)
        {
            context.Post(state => ((Action)state)(), continuation);
        }

        public void GetResult() { }
    }
}
