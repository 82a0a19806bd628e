/*
 * Builds the fixed set of native communication channels and the one scanning handler that this
 * provider exposes through members set on its base class. Each channel is given its own scheduler
 * manager. The BLE channel alone also gets an event-monitor scheduler, and it is published both as
 * the peripheral-mode channel and as the Bluetooth entry in the channel map. The map must be
 * filled before the scanning handler is built, because the handler is handed a filtered list taken
 * from it.
 */
using System.Collections.Generic;
using System.Linq;
using Arc.Common;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.NativeWrapper;

namespace ArcAir.BusinessLogic
{
    /// <summary>
    /// Every inherited member it sets (CommunicationChannels, BlePeripheralModeChannel,
    /// ScanningHandlers) is assigned once, in the constructor.
    /// </summary>
    public class NativeSupportedChannelsProvider : SupportedChannelsProviderBase
    {
        public NativeSupportedChannelsProvider(ILoggingFactory loggingFactory)
        {
            // BLE is the only channel here given two schedulers, an EventMonitor and a
            // DataMonitor; every other channel below gets a single DataMonitor scheduler.
            ISchedulerManager bleCommunicationChannelSchedulerManager = new SchedulerManager();
            bleCommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.EventMonitor);
            bleCommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.DataMonitor);

            var bleCommunicationChannel = new BleCommChannel(bleCommunicationChannelSchedulerManager, loggingFactory);

            // This is the same instance stored under Bluetooth in CommunicationChannels below, so
            // state changed through either reference is seen through the other.
            BlePeripheralModeChannel = bleCommunicationChannel;

            // Each channel gets a new manager and scheduler, so no two channels share one.
            ISchedulerManager zigbeeCommunicationChannelSchedulerManager = new SchedulerManager();
            zigbeeCommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.DataMonitor);

            ISchedulerManager comport3CommunicationChannelSchedulerManager = new SchedulerManager();
            comport3CommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.DataMonitor);

            ISchedulerManager comport4CommunicationChannelSchedulerManager = new SchedulerManager();
            comport4CommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.DataMonitor);

            ISchedulerManager comport5CommunicationChannelSchedulerManager = new SchedulerManager();
            comport5CommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.DataMonitor);

            ISchedulerManager comport6CommunicationChannelSchedulerManager = new SchedulerManager();
            comport6CommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.DataMonitor);

            ISchedulerManager comport7CommunicationChannelSchedulerManager = new SchedulerManager();
            comport7CommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.DataMonitor);

            ISchedulerManager comport8CommunicationChannelSchedulerManager = new SchedulerManager();
            comport8CommunicationChannelSchedulerManager.AddScheduler(new Scheduler(), SchedulerType.DataMonitor);

            // Eight entries, one per CommunicationType. The initializer calls Add, so a repeated
            // key would throw ArgumentException during construction. Each Rs485CommChannel is also
            // passed its own CommunicationType, which must match the key it is stored under,
            // Comport3 through Comport8.
            CommunicationChannels =
                new Dictionary<CommunicationType, ICommunicationChannel>
                {
                    {
                        CommunicationType.Bluetooth,
                        bleCommunicationChannel
                    },
                    {
                        CommunicationType.Zigbee,
                        new ZigbeeCommChannel(zigbeeCommunicationChannelSchedulerManager, loggingFactory)
                    },
                    {
                        CommunicationType.Comport3,
                        new Rs485CommChannel(CommunicationType.Comport3, comport3CommunicationChannelSchedulerManager, loggingFactory)
                    },
                    {
                        CommunicationType.Comport4,
                        new Rs485CommChannel(CommunicationType.Comport4, comport4CommunicationChannelSchedulerManager, loggingFactory)
                    },
                    {
                        CommunicationType.Comport5,
                        new Rs485CommChannel(CommunicationType.Comport5, comport5CommunicationChannelSchedulerManager, loggingFactory)
                    },
                    {
                        CommunicationType.Comport6,
                        new Rs485CommChannel(CommunicationType.Comport6, comport6CommunicationChannelSchedulerManager, loggingFactory)
                    },
                    {
                        CommunicationType.Comport7,
                        new Rs485CommChannel(CommunicationType.Comport7, comport7CommunicationChannelSchedulerManager, loggingFactory)
                    },
                    {
                        CommunicationType.Comport8,
                        new Rs485CommChannel(CommunicationType.Comport8, comport8CommunicationChannelSchedulerManager, loggingFactory)
                    }
                };

            // Must run after CommunicationChannels is assigned. OfType keeps only the channels
            // that implement IComPortBasedCommunicationChannel, and ToList copies them into a new
            // list, so the handler won't see channels added to the map later.
            ScanningHandlers =
                new List<IScanningHandler>
                {
                    new NativeScanningHandler(loggingFactory,
                        CommunicationChannels.Values.OfType<IComPortBasedCommunicationChannel>().ToList())
                };
        }
    }
}
