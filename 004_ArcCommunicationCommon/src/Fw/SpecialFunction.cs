namespace Arc.Communication.Common.Fw
{
    /// <summary>
    ///     Special functions are used to indicate the type of firmware file that will be updated in the SPD
    /// </summary>
    public enum SpecialFunction
    {
        /// <summary>
        ///     No special function
        /// </summary>
        NoSpecialFn = 0x00,

        /// <summary>
        ///     Updates application with nRF Soft Device (controls all the radio communications)
        /// </summary>
        UpdateSoftDevice = 0x01,

        /// <summary>
        /// Updates application with nRF Soft Device not using encryption
        /// </summary>
        UpdateSoftDeviceNoAes = 0x81,

        /// <summary>
        ///     Updates application with nRF sensors application
        /// </summary>
        UpdateNrfApplication = 0x02,

        /// <summary>
        /// Updates application with nRF sensors application not using encryption
        /// </summary>
        UpdateNrfApplicationNoAes = 0x82,

        /// <summary>
        ///     Updates application with STM sensor application
        /// </summary>
        UpdateStmApplication = 0x03,

        /// <summary>
        /// Updates application with STM sensor application not using encryption
        /// </summary>
        UpdateStmApplicationNoAes = 0x83,

        /// <summary>
        ///     Indicates the end of the firmware update
        /// </summary>
        FwUpdateFinish = 0x04
    }
}
