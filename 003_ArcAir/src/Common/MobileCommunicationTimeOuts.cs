/*
 * Plain holder of three integer timing settings of the mobile connection; ConfigurationHandler
 * fills it from appSettings, a missing value as 0.
 */
using Arc.Communication.Common.Interfaces;

namespace ArcAir.Common
{
    public class MobileCommunicationTimeOuts : IMobileCommunicationTimeOuts
    {
        public int TimeOutMobileConnectionWriteToMobileOperation { get; set; }

        public int WaitCounterMobileConnectionReadFromMobileOperation { get; set; }

        public int SleepTimeMobileConnectionReadFromMobileOperation { get; set; }
    }
}
