// Part of the device stand-in: Android's main thread, a loop that runs posted work in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace AndroidHost
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Action<Exception> OnError = e => Console.WriteLine("[device] unhandled: " + e);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs queued work until the queue has been idle for idleMs, or until timeoutMs.</summary>
        public void RunUntilIdle(int idleMs = 300, int timeoutMs = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                if (!queue.TryTake(out var work, idleMs)) return;
                RunOne(work);
            }
        }

        /// <summary>Runs queued work for the given time.</summary>
        public void RunFor(int ms)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (true)
            {
                var left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0) return;
                if (queue.TryTake(out var work, left)) RunOne(work);
            }
        }

        void RunOne(Action work)
        {
            try { work(); } catch (Exception e) { OnError(e); }
        }
    }
}
