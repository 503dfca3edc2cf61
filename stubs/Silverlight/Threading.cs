// Stand-in for Silverlight's dispatcher. Time is the dispatcher's own clock: the host lets it pass
// with Advance, which runs every timer tick that falls due, in time order, and queued actions after.
using System.Collections.Generic;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly List<Action> queue = new List<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        internal TimeSpan Now;

        /// <summary>
        /// Silverlight's BeginInvoke returns a DispatcherOperation; this stub returns nothing.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            queue.Add(a);
        }

        public void Advance(TimeSpan time)
        {
            TimeSpan end = Now + time;
            while (true)
            {
                DispatcherTimer next = null;
                foreach (DispatcherTimer timer in Timers)
                {
                    if (timer.Due <= end && (next == null || timer.Due < next.Due))
                        next = timer;
                }
                if (next == null)
                    break;
                Now = next.Due;
                next.Due += next.Interval;
                Application.Run(next.RaiseTick);
                RunQueue();
            }
            Now = end;
            RunQueue();
        }

        private void RunQueue()
        {
            while (queue.Count > 0)
            {
                Action a = queue[0];
                queue.RemoveAt(0);
                Application.Run(a);
            }
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Deployment.Current.Dispatcher;
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = dispatcher.Now + Interval;
            if (!dispatcher.Timers.Contains(this))
                dispatcher.Timers.Add(this);
        }

        public void Stop()
        {
            dispatcher.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
