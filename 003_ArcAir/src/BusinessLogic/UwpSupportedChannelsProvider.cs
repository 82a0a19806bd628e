/*
 * Builds the channel set for the UWP configuration: a BLE peripheral-mode channel, a BLE
 * central-mode channel and the same seven RS-485 channels as the USB setup. Each RS-485 channel
 * except Sagittarius gets a private SchedulerManager with one periodic Scheduler, while
 * Sagittarius gets an empty SchedulerManager. Two scanning handlers are registered, the native
 * COM-port handler and the BLE central channel itself, so scans cover both serial ports and BLE.
 */
using Arc.Common;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Communication.NativeWrapper;
using Arc.Communication.Uwp.Ble;
using System.Collections.Generic;
using System.Linq;

namespace ArcAir.BusinessLogic
{
    class UwpSupportedChannelsProvider : SupportedChannelsProviderBase
    {
        public UwpSupportedChannelsProvider(IMobileCommunicationTimeOuts timeOuts, ILoggingFactory loggingFactory)
        {
            // Peripheral mode is held in its own member rather than in the dictionary, so it is
            // neither looked up by CommunicationType nor passed to a scanning handler.
            BlePeripheralModeChannel = new UwpBlePeripheralModeChannel(timeOuts, loggingFactory);

            var bleCentralModeScheduler = new SchedulerManager();
            bleCentralModeScheduler.AddScheduler(new Scheduler(), SchedulerType.Periodic);

            var rs485Scheduler0 = new SchedulerManager();
            rs485Scheduler0.AddScheduler(new Scheduler(), SchedulerType.Periodic);
            var rs485Scheduler1 = new SchedulerManager();
            rs485Scheduler1.AddScheduler(new Scheduler(), SchedulerType.Periodic);
            var rs485Scheduler2 = new SchedulerManager();
            rs485Scheduler2.AddScheduler(new Scheduler(), SchedulerType.Periodic);
            var rs485Scheduler3 = new SchedulerManager();
            rs485Scheduler3.AddScheduler(new Scheduler(), SchedulerType.Periodic);
            var rs485Scheduler4 = new SchedulerManager();
            rs485Scheduler4.AddScheduler(new Scheduler(), SchedulerType.Periodic);
            var rs485Scheduler5 = new SchedulerManager();
            rs485Scheduler5.AddScheduler(new Scheduler(), SchedulerType.Periodic);

            // Unlike the USB provider, ArtemisIIPro is built here without the extra true argument.
            CommunicationChannels = new Dictionary<CommunicationType, ICommunicationChannel>
            {
                { CommunicationType.Ble_Central, new UwpBleCentralModeChannel(loggingFactory) },
                { CommunicationType.Rs485_ArtemisIIPro, new Rs485CommChannel(CommunicationType.Rs485_ArtemisIIPro, rs485Scheduler0, loggingFactory) },
                { CommunicationType.Rs485_Lyra, new Rs485CommChannel(CommunicationType.Rs485_Lyra, rs485Scheduler1, loggingFactory) },
                { CommunicationType.Rs485_Virgo, new Rs485CommChannel(CommunicationType.Rs485_Virgo, rs485Scheduler2, loggingFactory) },
                { CommunicationType.Rs485_FatTitans, new Rs485CommChannel(CommunicationType.Rs485_FatTitans, rs485Scheduler3, loggingFactory) },
                { CommunicationType.Rs485_P2mKit, new Rs485CommChannel(CommunicationType.Rs485_P2mKit, rs485Scheduler4, loggingFactory) },
                { CommunicationType.Rs485_TsiRtcKit, new Rs485CommChannel(CommunicationType.Rs485_TsiRtcKit, rs485Scheduler5, loggingFactory) },
                { CommunicationType.Rs485_Sagittarius, new Rs485CommChannel(CommunicationType.Rs485_Sagittarius, new SchedulerManager(), loggingFactory) }
            };

            // Both entries read from the dictionary, so it must be filled first. The as cast puts
            // null in the list if the BLE central channel does not implement IScanningHandler.
            ScanningHandlers = new List<IScanningHandler>
            {
                new NativeScanningHandler(loggingFactory, CommunicationChannels.Values.OfType<IComPortBasedCommunicationChannel>().ToList()),
                CommunicationChannels[CommunicationType.Ble_Central] as IScanningHandler
            };
        }
    }
}
