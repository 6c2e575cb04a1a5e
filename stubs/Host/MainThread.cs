// Stand-in for the phone's main (UI) thread: one thread runs what is posted to it, in order, and is
// the SynchronizationContext, so the app's awaits come back to it. What the app leaves unhandled is
// printed and kept in Crashes, where a phone would close the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace TorbeRo.Host
{
    public sealed class MainThread : SynchronizationContext
    {
        static readonly MainThread context = new MainThread();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public static List<Exception> Crashes { get; } = new List<Exception>();

        MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public static bool IsCurrent => Thread.CurrentThread == context.thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("[crash] " + e);
                    Crashes.Add(e);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
                d(state);
            else
                Invoke(() => d(state)).Wait();
        }

        public static void BeginInvoke(Action action) => context.Post(_ => action(), null);

        public static Task<T> Invoke<T>(Func<T> func)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvoke(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task;
        }

        public static Task Invoke(Action action) => Invoke(() => { action(); return true; });
    }
}
