/*
 * Builds the communication channels for the USB configuration: seven RS-485 channels keyed by
 * CommunicationType, plus one native scanning handler over those channels. Six of the channels
 * each get their own SchedulerManager holding one periodic Scheduler, so their periodic work does
 * not share a scheduler. The Sagittarius channel gets a SchedulerManager with no scheduler added.
 * The dictionary and the handler list are assigned to members inherited from
 * SupportedChannelsProviderBase, and the scanning handler is built after the dictionary because it
 * reads the dictionary's values.
 */
using Arc.Communication.Common;
using Arc.Communication.Common.Enums;
using Arc.Communication.Common.Interfaces;
using Arc.Common;
using Arc.Common.Interfaces;
using Arc.Communication.NativeWrapper;
using System.Collections.Generic;
using System.Linq;

namespace ArcAir.BusinessLogic
{
    public class UsbSupportedChannelsProvider : SupportedChannelsProviderBase
    {
        public UsbSupportedChannelsProvider(ILoggingFactory loggingFactory)
        {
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

            // Only the ArtemisIIPro channel passes the extra true argument. Each key matches the
            // type given to its channel's constructor.
            CommunicationChannels = new Dictionary<CommunicationType, ICommunicationChannel>
            {
                { CommunicationType.Rs485_ArtemisIIPro, new Rs485CommChannel(CommunicationType.Rs485_ArtemisIIPro, rs485Scheduler0, loggingFactory, true) },
                { CommunicationType.Rs485_Lyra, new Rs485CommChannel(CommunicationType.Rs485_Lyra, rs485Scheduler1, loggingFactory) },
                { CommunicationType.Rs485_Virgo, new Rs485CommChannel(CommunicationType.Rs485_Virgo, rs485Scheduler2, loggingFactory) },
                { CommunicationType.Rs485_FatTitans, new Rs485CommChannel(CommunicationType.Rs485_FatTitans, rs485Scheduler3, loggingFactory) },
                { CommunicationType.Rs485_P2mKit, new Rs485CommChannel(CommunicationType.Rs485_P2mKit, rs485Scheduler4, loggingFactory) },
                { CommunicationType.Rs485_TsiRtcKit, new Rs485CommChannel(CommunicationType.Rs485_TsiRtcKit, rs485Scheduler5, loggingFactory) },
                { CommunicationType.Rs485_Sagittarius, new Rs485CommChannel(CommunicationType.Rs485_Sagittarius, new SchedulerManager(), loggingFactory) }
            };

            // OfType keeps only the channels that implement IComPortBasedCommunicationChannel, so
            // a channel added without that interface is not scanned.
            ScanningHandlers = new List<IScanningHandler>
            {
                new NativeScanningHandler(loggingFactory, CommunicationChannels.Values.OfType<IComPortBasedCommunicationChannel>().ToList()),
            };
        }
    }
}
