// Stand-in for Silverlight's DispatcherSynchronizationContext: the UI thread's context, so that work
// other threads hand back (the completion events of WebClient downloads) runs on the dispatcher, as
// in the plug-in. The clock runs that work, and waits for operations still under way.
using System.Collections.Concurrent;
using System.Threading;
using SilverlightStandIn;

namespace System.Windows.Threading
{
    public class DispatcherSynchronizationContext : SynchronizationContext
    {
        private static readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();
        private static int underWay;

        /// <summary>Makes it the current thread's context (the thread that runs the application).</summary>
        internal static void Install()
        {
            if (!(Current is DispatcherSynchronizationContext))
                SetSynchronizationContext(new DispatcherSynchronizationContext());
        }

        public override void Post(SendOrPostCallback d, object state) { posted.Add(() => d(state)); }
        public override void OperationStarted() { Interlocked.Increment(ref underWay); }
        public override void OperationCompleted() { Interlocked.Decrement(ref underWay); }

        /// <summary>Runs one piece of posted work; while operations are under way, waits for their next post (10 s at most).</summary>
        internal static bool RunOne()
        {
            Action work;
            if (!posted.TryTake(out work) && !(Volatile.Read(ref underWay) > 0 && posted.TryTake(out work, 10000)))
                return false;
            Report.Guard(work);
            return true;
        }
    }
}
