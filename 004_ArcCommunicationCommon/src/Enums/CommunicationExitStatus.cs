namespace Arc.Communication.Common.Enums
{
    /// <summary>
    /// Result codes of the communication facade; 0 means success.
    /// </summary>
    public enum CommunicationExitStatus
    {
        eDPAPIComLayer_OK = 0,

        eDPAPIComLayer_alreadyRunning,

        eDPAPIComLayer_deviceNotValidInstance,

        eDPAPIComLayer_assertFailed,

        eArcDev_notValidParameter,

        eArcDev_notSupported
    }
}
