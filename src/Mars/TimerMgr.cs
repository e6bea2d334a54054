using System;

namespace Mars.Core
{
    /// <summary>
    /// The timer service's clock: Schedule, called once a frame, reads the clock given to the
    /// constructor (milliseconds).
    /// </summary>
    public class TimerMgr
    {
        public static TimerMgr Instance;

        readonly Func<long> clockMs;

        long now;

        public TimerMgr(Func<long> clockMs)
        {
            this.clockMs = clockMs;
            now = clockMs();
        }

        public void Schedule()
        {
            now = clockMs();
        }
    }
}
