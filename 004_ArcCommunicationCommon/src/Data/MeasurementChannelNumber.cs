namespace Arc.Communication.Common.Data
{
    /// <summary>
    /// Encapsulates all known measurement channel numbers that a sensor could be returning.
    /// </summary>
    public enum MeasurementChannelNumber
    {
        /// <summary>
        /// The permittivity
        /// </summary>
        Permittivity = 12,

        /// <summary>
        /// The conductivity
        /// </summary>
        Conductivity = 2,

        /// <summary>
        /// The fc
        /// </summary>
        Fc = 8,

        /// <summary>
        /// The delta eps
        /// </summary>
        DeltaEps = 9,

        /// <summary>
        /// The alpha
        /// </summary>
        Alpha = 7,

        /// <summary>
        /// The cole fit r2
        /// </summary>
        ColeFitR2 = 10,

        /// <summary>
        /// The cole fit RMSE
        /// </summary>
        ColeFitRmse = 11
    }
}
