/*
 * Runs periodic sensor scans across all communication channels and reports the results to a single
 * registered delegate. Start starts each scanning handler and arms a one-shot timer. Each timer
 * callback holds the static SyncObj lock while it refreshes channel connection state, scans every
 * channel in parallel, filters the results and re-arms itself one second later. Advertiser notices
 * fire only when scan success changes, and sensor lists go out only after error-free scans. The
 * scanning flag and its lock are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Common.Interfaces;


namespace Arc.Communication.Common
{
    public class DevicesScanner : IDevicesScanner
    {
        /// <summary>
        /// Every lock around the delegate uses this object. Locking a null object throws
        /// ArgumentNullException, so members that lock on it fail until it is assigned.
        /// </summary>
        private object externalsSyncObject;
        /// <summary>
        /// Static and guarded by the static SyncObj, so a TimerStart on one instance makes
        /// isScanning true for every instance.
        /// </summary>
        private static bool isScanning;
        private static readonly object SyncObj = new object();

        private readonly ILoggingAdapter loggingAdapter;
        private readonly Timer scanTimer;
        private readonly SensorScanFilter sensorScanFilter;

        private ISensorScanDelegate sensorScanDelegate;
        private ISupportedChannelsProvider supportedChannelsProvider;

        /// <summary>
        /// Null until the first scan after TimerStart completes. After that it records whether the
        /// previous scan had zero errors, which drives the advertiser transitions.
        /// </summary>
        private bool? mLastScanSucceeded;
        private bool suspendScanning;

        public DevicesScanner(ILoggingFactory loggingFactory)
        {
            loggingAdapter = loggingFactory.GetLoggingAdapter(GetType());
            sensorScanFilter = SensorScanFilter.GetInstance(loggingFactory);
            // The timer is created disarmed (due time Infinite). Every later Change passes period
            // Infinite, so the 1000 period given here never takes effect and each firing is
            // one-shot.
            scanTimer = new Timer(new TimerCallback(ScanTimerCallback), null, Timeout.Infinite, 1000);
        }

        public bool IsScanning
        {
            get { return OnIsScanning(); }
        }

        public bool IsStarted
        {
            get
            {
                lock (ExternalsSyncObject)
                {
                    return sensorScanDelegate != null;
                }
            }
        }

        public ISupportedChannelsProvider SupportedChannelsProvider
        {
            protected get { return supportedChannelsProvider; }
            set
            {
                // Only the first assignment counts. Later ones are ignored, without unsubscribing
                // or resubscribing any channel.
                if (supportedChannelsProvider != null)
                {
                    return; // property was already set!
                }

                supportedChannelsProvider = value;

                // Subscribes only to the channels present at this moment; value must be non-null.
                foreach (var channel in value.Channels)
                {
                    channel.Notify += OnChannelNotification;
                }
            }
        }

        public object ExternalsSyncObject
        {
            get { return externalsSyncObject; }
            set { externalsSyncObject = value; }
        }

        public void AdvertiserScanStarted()
        {
            lock (ExternalsSyncObject)
            {
                var scanDelegate = sensorScanDelegate;
                // The call runs under the lock, so delegate callbacks are serialized with
                // RegisterDelegate and Stop.
                scanDelegate?.AdvertiserScanStarted();
            }
        }

        public void AdvertiserScanStopped()
        {
            lock (ExternalsSyncObject)
            {
                var scanDelegate = sensorScanDelegate;
                scanDelegate?.AdvertiserScanStopped();
            }
        }

        public void NewDeviceScanResultAvailable(List<SensorScanData> scannedSensors, DeviceScanResult deviceScanResult)
        {
            Stopwatch scanWatch = null;
            // Timing is measured only when performance logging is enabled. Otherwise scanWatch
            // stays null, hence the null-conditional uses below.
            if (loggingAdapter.IsDevicesScanPerformanceLoggingEnabled())
            {
                scanWatch = Stopwatch.StartNew();
            }

            lock (ExternalsSyncObject)
            {
                var scanDelegate = sensorScanDelegate;
                scanDelegate?.NewDeviceScanResultAvailable(scannedSensors, deviceScanResult);
            }

            if (loggingAdapter.IsDevicesScanPerformanceLoggingEnabled())
            {
                scanWatch?.Stop();
                loggingAdapter.Debug("(performance) NewDeviceScanResultAvailable delegate took {0:N0}ms", scanWatch?.Elapsed.TotalMilliseconds);
            }
        }

        public void SuspendScanning()
        {
            lock (SyncObj)
            {
                // Takes effect at the next callback, which returns early without re-arming the
                // timer, so scanning halts until ResumeScanning. If a scan is in progress, this
                // call waits for it to finish because the callback holds SyncObj.
                suspendScanning = true;
            }
        }

        public void ResumeScanning()
        {
            lock (SyncObj)
            {
                suspendScanning = false;

                // The suspended callback did not re-arm the timer, so it is restarted here with a
                // one-second delay, but only if scanning was started.
                if (isScanning)
                {
                    scanTimer.Change(1000, Timeout.Infinite);
                }
            }
        }

        public void ForceScanning()
        {
            // Runs a scan synchronously on the caller's thread with the same guards as the timer.
            // It waits for any callback already running and also re-arms the timer for one second
            // later.
            ScanTimerCallback(null);
        }

        public void Start()
        {
            // Handlers start before TimerStart, so the immediate first scan runs after every
            // handler has started. Start does not register a delegate; that is done separately
            // through RegisterDelegate.
            foreach (var scanningHandler in SupportedChannelsProvider.ScanningHandlers)
            {
                scanningHandler.StartScanning();
            }

            TimerStart();
        }

        public bool Stop()
        {
            // Stop acts only when a delegate is registered. Without one it returns false and
            // leaves handlers and timer as they are.
            if (!UnsetSensorScanDelegate())
            {
                return false; // Was not even active!
            }

            foreach (var scanningHandler in SupportedChannelsProvider.ScanningHandlers)
            {
                scanningHandler.StopScanning();
            }

            TimerStop();
            return true;
        }

        public void UpdateChannelsConnectionState()
        {
            Stopwatch scanWatch = null;
            try
            {
                if (loggingAdapter.IsDevicesScanPerformanceLoggingEnabled())
                {
                    scanWatch = Stopwatch.StartNew();
                }
                OnUpdateChannelsConnectionState();
            }
            finally
            {
                if (loggingAdapter.IsDevicesScanPerformanceLoggingEnabled())
                {
                    scanWatch?.Stop();

                    loggingAdapter.Debug("(performance) OnUpdateChannelsConnectionState took {0:N0}ms", scanWatch?.Elapsed.TotalMilliseconds);
                }
            }
        }

        /// <summary>
        /// Uses FullScanSensors on the given channels and skips the timer, the suspend flag and
        /// the filter.
        /// </summary>
        public Tuple<int, List<SensorScanData>> FullScanDevices(IList<ICommunicationChannel> selectedChannels)
        {
            if (selectedChannels == null)
            {
                throw new ArgumentNullException("Selected Channels");
            }

            // Each channel scans with its own scan mode. This path does not take SyncObj, so it
            // can run alongside a timer scan.
            return ScanDevices(selectedChannels, channel => channel.FullScanSensors(channel.GetScanMode()));
        }

        public void RegisterDelegate(ISensorScanDelegate sensorScanDelegate)
        {
            lock (ExternalsSyncObject)
            {
                // Replaces any previous delegate. Passing null leaves IsStarted false and makes a
                // later Stop return false.
                this.sensorScanDelegate = sensorScanDelegate;
            }
        }

        protected virtual bool OnIsScanning()
        {
            // Virtual so a subclass can replace the check; the base version reads the static flag
            // under SyncObj.
            lock (SyncObj)
            {
                return isScanning;
            }
        }

        protected Tuple<int, List<SensorScanData>> ScanDevices()
        {
            Stopwatch scanWatch = null;
            try
            {
                if (loggingAdapter.IsDevicesScanPerformanceLoggingEnabled())
                {
                    scanWatch = Stopwatch.StartNew();
                }
                // An error inside a channel task surfaces from this call as an AggregateException,
                // and the finally block still logs the elapsed time.
                return ScanDevices(supportedChannelsProvider.Channels, channel => channel.ScanSensors());
            }
            finally
            {
                if (loggingAdapter.IsDevicesScanPerformanceLoggingEnabled())
                {
                    scanWatch?.Stop();

                    loggingAdapter.Debug("(performance) ScanDevices took {0:N0}ms", scanWatch?.Elapsed.TotalMilliseconds);
                }
            }
        }

        protected virtual void OnUpdateChannelsConnectionState()
        {
            foreach (var scanningHandler in SupportedChannelsProvider.ScanningHandlers)
            {
                scanningHandler.UpdateChannelsConnectionState();
            }
        }


        private void ScanTimerCallback(object state)
        {
            Stopwatch scanWatch = null;
            try
            {
                lock (SyncObj)
                {
                    // Returning here, before the inner try, skips the re-arm in its finally. After
                    // TimerStop or SuspendScanning the timer therefore stays idle until TimerStart
                    // or ResumeScanning arms it again.
                    if (!isScanning || suspendScanning)
                    {
                        return;
                    }

                    try
                    {
                        if (loggingAdapter.IsDevicesScanPerformanceLoggingEnabled())
                        {
                            scanWatch = Stopwatch.StartNew();
                        }

                        UpdateChannelsConnectionState();

                        // ScanDevices
                        var tuple = ScanDevices();
                        var errorCounter = tuple.Item1;
                        var scannedSensors = tuple.Item2;
                        // With no channels, scannedSensors is null and is passed to the filter
                        // unchanged.
                        var filteredScannedSensors = sensorScanFilter.Filter(SupportedChannelsProvider.Channels, scannedSensors);


                        // Notify internals-delegate
                        if (!mLastScanSucceeded.HasValue)
                        {
                            if (errorCounter == 0)
                            {
                                AdvertiserScanStarted();
                            }
                            else
                            {
                                AdvertiserScanStopped();
                            }
                        }
                        else
                        {
                            if (errorCounter == 0 && !mLastScanSucceeded.Value)
                            {
                                AdvertiserScanStarted();
                            }
                            else if (errorCounter != 0 && mLastScanSucceeded.Value)
                            {
                                AdvertiserScanStopped();
                            }
                        }

                        // Notify external-delegate
                        if (errorCounter == 0)
                        {
                            NewDeviceScanResultAvailable(filteredScannedSensors, DeviceScanResult.Successful);
                        }

                        // Recorded after the notices so the next scan compares against this
                        // outcome. The finally below re-arms the timer even if the scan throws,
                        // keeping a one-second gap between the end of one scan and the start of
                        // the next.
                        mLastScanSucceeded = (errorCounter == 0);
                    }
                    finally
                    {
                        // Update timer - to rescan
                        scanTimer.Change(1000, Timeout.Infinite);
                    }
                }

                return;
            }
            catch (OutOfMemoryException)
            {
                // Out-of-memory is rethrown. Any other exception, including an AggregateException
                // from a channel task, is logged, and the timer already re-armed in the inner
                // finally keeps scanning.
                throw;
            }
            catch (Exception ex)
            {
                loggingAdapter.Error(ex, "Error during scan");
            }
            finally
            {
                if (loggingAdapter.IsDevicesScanPerformanceLoggingEnabled())
                {
                    // Why information? Otherwise we have to activate debug logging for performance logging
                    scanWatch?.Stop();
                    // Logged at Information level; an existing comment above explains why.
                    loggingAdapter.Information("(performance) ScanTimerCallback took {0:N0}ms", scanWatch?.Elapsed.TotalMilliseconds);
                }
            }
        }

        private void TimerStart()
        {
            lock (SyncObj)
            {
                if (!isScanning)
                {
                    // trigger a first read of connected sensors
                    mLastScanSucceeded = null;

                    // Due time 0 starts the first scan at once. The callback blocks on SyncObj
                    // until this method sets isScanning and releases the lock, so it never sees
                    // the flag still false.
                    scanTimer.Change(0, Timeout.Infinite);

                    isScanning = true;
                }
            }
        }

        private void TimerStop()
        {
            lock (SyncObj)
            {
                if (isScanning)
                {
                    // A callback already running re-arms the timer in its finally. Its next firing
                    // sees isScanning false and returns without re-arming again.
                    scanTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    isScanning = false;
                }
            }
        }

        private void OnChannelNotification(object sender, NotificationEventArgs args)
        {
            // Forwards only AdvancedDongleAvailable notifications; every other type and a null
            // argument are dropped.
            if (args != null && args.NotificationType == NotificationType.AdvancedDongleAvailable)
            {
                // Just forward to external Delegate
                lock (ExternalsSyncObject)
                {
                    var scanDelegate = sensorScanDelegate;
                    scanDelegate?.AdvancedDongle();
                }
            }
        }

        private Tuple<int, List<SensorScanData>> ScanDevices(IList<ICommunicationChannel> channels, Func<ICommunicationChannel, Tuple<int, List<SensorScanData>>> search)
        {
            if (channels == null)
            {
                throw new ArgumentNullException("channels");
            }

            if (search == null)
            {
                throw new ArgumentNullException("search");
            }

            if (channels.Count > 0)
            {
                var tasks = new Task<Tuple<int, List<SensorScanData>>>[channels.Count];

                for (var i = 0; i < channels.Count; i++)
                {
                    // Each channel gets its own thread-pool task. channel is declared inside the
                    // loop, so every lambda captures a different instance.
                    var channel = channels[i];
                    tasks[i] = Task.Run(() => search(channel));
                }

                // Sums error counts and joins the sensor lists in channel order. For example,
                // channel A returning (1, [s1]) and B returning (0, [s2, s3]) give (1, [s1, s2,
                // s3]). If any task faulted, reading its Result throws, and Wait below rethrows it
                // as an AggregateException.
                var continuation = Task.Factory
                    .ContinueWhenAll(tasks, taskResults =>
                    {
                        var errorCounter = 0;
                        var successfullyScannedDevices = new List<SensorScanData>();

                        foreach (var taskResult in taskResults)
                        {
                            errorCounter += taskResult.Result.Item1;
                            successfullyScannedDevices.AddRange(taskResult.Result.Item2);
                        }
                        return new Tuple<int, List<SensorScanData>>(errorCounter, successfullyScannedDevices);
                    });
                // Blocks the caller until every channel has finished.
                continuation.Wait();
                return continuation.Result;
            }

            // With no channels, returns zero errors with a null list rather than an empty one.
            var task = new Task<Tuple<int, List<SensorScanData>>>(() => new Tuple<int, List<SensorScanData>>(0, null));
            task.RunSynchronously();
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Returns whether a delegate was registered, clearing it under the same lock used for
        /// delegate calls.
        /// </summary>
        private bool UnsetSensorScanDelegate()
        {
            lock (ExternalsSyncObject)
            {
                if (sensorScanDelegate != null)
                {
                    sensorScanDelegate = null;
                    return true;
                }

                return false; // was not even active!
            }
        }
    }
}
