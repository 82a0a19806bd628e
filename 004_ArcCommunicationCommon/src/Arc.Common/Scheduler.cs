/*
 * Provides one-shot timers per purpose. SchedulerManager keeps one Scheduler for each
 * SchedulerType, creating it on first request under a lock on its dictionary. Each Scheduler wraps
 * a System.Threading.Timer that has no period. Reschedule makes Run fire once on a thread-pool
 * thread, and Stop disarms it. Reschedule, Stop and CheckCondition take the same per-scheduler
 * lock, so they run one after another.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Arc.Common
{
    public enum SchedulerType
    {
        Periodic,
        CommLibSingleRun,
        CommunicationChannelCommunicationQueue
    }

    public interface ISchedulerManager
    {
        Scheduler GetScheduler(SchedulerType schedulerType);

        void Stop(SchedulerType schedulerType);

        void AddScheduler(Scheduler scheduler, SchedulerType schedulerType);
    }

    /// <summary>
    /// A one-shot timer: Reschedule arms it to raise Run once after the given time, a new call re-arms it.
    /// </summary>
    public class Scheduler
    {
        private readonly object _lock = new object();
        private readonly Timer _timer;

        public event EventHandler Run;

        public Scheduler()
        {
            // The timer is created disarmed, with an Infinite due time. Run is read when the timer
            // fires, so handlers added after construction are still called. With no handler the
            // tick does nothing.
            _timer = new Timer(state => Run?.Invoke(this, EventArgs.Empty), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Reschedule(int milliseconds)
        {
            lock (_lock)
            {
                // An Infinite period keeps the timer one-shot. Calling again before it fires
                // replaces the pending due time: Reschedule(500) followed by Reschedule(2000)
                // fires once, about 2000 ms after the second call.
                _timer.Change(milliseconds, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        public bool CheckCondition(Func<bool> condition)
        {
            lock (_lock)
            {
                // The condition is evaluated while the lock is held, so it must not block for
                // long.
                return condition();
            }
        }
    }

    /// <summary>
    /// Holds one scheduler per type and creates it on first request.
    /// </summary>
    public class SchedulerManager : ISchedulerManager
    {
        private readonly Dictionary<SchedulerType, Scheduler> _schedulers = new Dictionary<SchedulerType, Scheduler>();

        public Scheduler GetScheduler(SchedulerType schedulerType)
        {
            lock (_schedulers)
            {
                if (!_schedulers.TryGetValue(schedulerType, out var scheduler))
                {
                    scheduler = new Scheduler();
                    _schedulers.Add(schedulerType, scheduler);
                }
                return scheduler;
            }
        }

        public void Stop(SchedulerType schedulerType)
        {
            // Stopping a type that has never been requested creates its scheduler first, and then
            // disarms it.
            GetScheduler(schedulerType).Stop();
        }

        public void AddScheduler(Scheduler scheduler, SchedulerType schedulerType)
        {
            lock (_schedulers)
            {
                // The indexer overwrites any scheduler already held for this type, and does not
                // call Stop on the old one.
                _schedulers[schedulerType] = scheduler;
            }
        }
    }
}
