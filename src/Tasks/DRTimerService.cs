/*
 * Process-wide timer that calls registered services back at their own intervals. A single
 * System.Threading.Timer ticks, and each tick runs RunCallBacks. RunCallBacks calls each service
 * whose delay has passed on a background thread with a timeout, drops one-shot entries, and
 * returns the seconds until the next entry is due, which becomes the next tick period. _locker
 * guards both creating Default and the registration list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DordaTec.Common.Tasks
{
    public class DRTimerService
    {
        #region enums & classes

        private class TimerData
        {
            public int DelayInSeconds { get; set; }
            public DateTime LastCall { get; set; } = DateTime.MinValue;
            public IDRTimerRequireService Service { get; set; }
            public Boolean Once { get; set; }
            public bool ToRemove { get; set; }
        }

        #endregion enums & classes

        #region members & consts

        private static object _locker = new object();

        private static DRTimerService _default = null;

        private readonly List<TimerData> _timerDatas;

        #endregion members & consts

        #region Properties

        /// <summary>
        /// Lazy creation with a second check under _locker; the first access also starts the timer.
        /// </summary>
        public static DRTimerService Default
        {
            get
            {
                if (_default != null)
                {
                    return _default;
                }
                lock (_locker)
                {
                    if (_default != null)
                    {
                        return _default;
                    }
                    _default = new DRTimerService();
                    _default.RunTimer();
                }
                return _default;
            }
        }

        #endregion Properties

        #region Implementation

        /// <summary>
        /// Upper bound, in seconds, on the tick period.
        /// </summary>
        private const int _delay = 30;
        /// <summary>
        /// Static and shared; RunTimer creates it only once.
        /// </summary>
        private static Timer _timer;

        internal void Stop()
        {
            _timer.Change(-1, -1);
        }


        private DRTimerService()
        {
            _timerDatas = new List<TimerData>();
        }

        /// <summary>
        /// Adds the entry under _locker and then resets the timer to tick every second, so a short
        /// new delay is not missed behind a longer period. Register is reached through Default,
        /// which has already created _timer.
        /// </summary>
        internal void Register(IDRTimerRequireService service, int delayInSeconds = 60, bool once = false)
        {
            try
            {
                lock (_locker)
                {
                    // LastCall starts at registration time, so the first call comes only after
                    // DelayInSeconds have passed.
                    _timerDatas.Add(new TimerData()
                    {
                        Service = service,
                        DelayInSeconds = delayInSeconds,
                        LastCall = DateTime.Now,
                        Once = once
                    });
                }
                _timer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Works on a copy of the list and calls services one after another while _locker is held,
        /// so Register waits until the pass ends. For example, with delays 60 and 10 just called,
        /// the next tick is min(30, 60, 10) = 10 seconds away. An overdue entry gives a negative
        /// value, which TimerCallBack raises to 1.
        /// </summary>
        private int RunCallBacks()
        {
            int min = _delay;
            lock (_locker)
            {
                foreach (var timerData in _timerDatas.ToList())
                {
                    // The test is strict, so an entry with a 1-second delay fires after more than
                    // one second has passed.
                    if ((DateTime.Now - timerData.LastCall).TotalSeconds > timerData.DelayInSeconds)
                    {                        
                        try
                        {
                            CalledFromAnotherThreadWithTimeout(timerData.Service);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                        if (timerData.Once)
                        {
                            timerData.ToRemove = true;
                        }
                        timerData.LastCall = DateTime.Now;
                    }
                    min = (int)Math.Min(min, timerData.DelayInSeconds - (DateTime.Now - timerData.LastCall).TotalSeconds);
                }
                _timerDatas.RemoveAll(t => t.ToRemove);
            }

            return min;
        }

        /// <summary>
        /// Waits up to 3 minutes (180000 ms) for the service before giving up on it. The thread is a
        /// background one, so a service that still hangs does not keep the process from exiting.
        /// </summary>
        private void CalledFromAnotherThreadWithTimeout(IDRTimerRequireService service)
        {
            var timeout = 180000; //3 minutes
            Thread thread = new Thread(() =>
            {
                try
                {
                    service.CallBack();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
            thread.IsBackground = true;

            thread.Start();
            if (!thread.Join(timeout))
            { 
                Console.WriteLine("Service " + service.GetType().ToString() + " hunged.");
                thread.Abort(); 
            }
        }

        private void RunTimer()
        {
            var delay = _delay * 1000;
            if (_timer == null)
            {
                _timer = new System.Threading.Timer(TimerCallBack, null, 0, delay);
            }
        }

        private volatile bool _flagInTimer = false;

        private void TimerCallBack(Object state)
        {
            // A tick that arrives while an earlier one is still running returns at once, so passes
            // do not overlap.
            if (_flagInTimer)
            {
                return;
            }
            _flagInTimer = true;
            try
            {
                int min = RunCallBacks();
                if (min < 1)
                {
                    min = 1;
                }

                _timer.Change(TimeSpan.FromSeconds(min), TimeSpan.FromSeconds(min));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                _flagInTimer = false;
            }
        }

        #endregion Implementation
    }
}
