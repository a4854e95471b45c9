/*
 * Fires a handler at a fixed interval once started. System.Timers.Timer resets itself by default,
 * so Elapsed repeats every timeout on a thread-pool thread until Stop.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Gallerel.Service.CloudLoggerService.Models
{
    public class TimeoutCommand
    {
        private Timer _timer;
        private TimeSpan _timeout;

        public TimeoutCommand(TimeSpan timeout, ElapsedEventHandler elapsedEventHandler)
        {
            _timeout = timeout;

            // A zero or negative timeout makes the Timer constructor throw ArgumentException.
            _timer = new Timer(_timeout.TotalMilliseconds);
            _timer.Elapsed += elapsedEventHandler;
        }

        public void Start()
        {
            _timer.Enabled = true;
        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        public void Stop()
        {
            _timer.Enabled = false;
        }
    }
}
