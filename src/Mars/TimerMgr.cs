using System;

namespace Mars.Core
{
    /// <summary>
    /// The timer service: no script adds a timer, so Schedule, called once a frame, has nothing to run.
    /// </summary>
    public class TimerMgr
    {
        public static TimerMgr Instance;

        public TimerMgr(Func<long> clockMs)
        {
        }

        public void Schedule()
        {
        }
    }
}
