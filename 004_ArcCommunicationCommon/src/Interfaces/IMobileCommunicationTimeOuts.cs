/*
 * Holds three settable integer timing values for writing to and reading from a mobile connection.
 */
namespace Arc.Communication.Common.Interfaces
{
    public interface IMobileCommunicationTimeOuts
    {
        int TimeOutMobileConnectionWriteToMobileOperation { get; set; }

        int WaitCounterMobileConnectionReadFromMobileOperation { get; set; }

        int SleepTimeMobileConnectionReadFromMobileOperation { get; set; }
    }
}
