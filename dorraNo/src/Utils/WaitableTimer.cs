using System.Threading;

namespace dorraNo.Utils
{
    /// <summary>
    /// A wait handle that is signalled when the time given to Change passes, and then again every
    /// period; -1 means never.
    /// </summary>
    public class WaitableTimer : EventWaitHandle
    {
        private readonly Timer timer;

        public WaitableTimer(EventResetMode mode)
            : base(false, mode)
        {
            timer = new Timer(state => Set(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Change(long dueTime, long period)
        {
            timer.Change(dueTime, period);
        }

        protected override void Dispose(bool explicitDisposing)
        {
            timer.Dispose();
            base.Dispose(explicitDisposing);
        }
    }
}
