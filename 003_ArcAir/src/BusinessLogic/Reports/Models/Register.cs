/*
 * Static table of numbers named as registers, grouped under the feature named in each field. They
 * are static readonly ints rather than constants, so they are read at run time and cannot serve as
 * switch case labels or attribute arguments.
 */
namespace ArcAir.BusinessLogic.Reports.Models
{
    public static class Register
    {
        public static readonly int Parameter1Values = 3114;

        public static readonly int Parameter2CurrentUnit = 3146;

        // HMG-1
        public static readonly int Hmg1MeasurementValueAndLimits = 2090;

        // HMG-2: CP 6
        public static readonly int Hmg2CaliPoint6Status = 18608;

        /// <summary>
        /// Value, Temperature, NrOfCalibrations, OperatingHours and SystemTime for this point lie
        /// 32 apart, from 18664 to 18792; Status, Limits and MeasuredUnit sit below them.
        /// </summary>
        public static readonly int Hmg2CaliPoint6Value = 18664;

        public static readonly int Hmg2CaliPoint6Temperature = 18696;

        public static readonly int Hmg2CaliPoint6NrOfCalibrations = 18728;

        public static readonly int Hmg2CaliPoint6OperatingHours = 18760;

        public static readonly int Hmg2CaliPoint6SystemTime = 18792;

        public static readonly int Hmg2CaliPoint6MeasuredUnit = 18632;

        public static readonly int Hmg2CaliPoint6Limits = 18614;

        public static readonly int AnalogOutput2Unit = 4504;

        public static readonly int Standard1Name = 38784;

        public static readonly int CurrentStandardSet = 10270;

        public static readonly int HumidityValueCp1 = 10592;

        public static readonly int HumidityValueCp2 = 11312;

        public static readonly int CurrentHumidityValue = 14192;

        public static readonly int CurrentPressureValue = 14160;

        public static readonly int QualityIndicators = 5472;

        //// Sender Parameter
        public static readonly int Parameter3Value = 3178;

        /// <summary>
        /// Several names share a number: 3722 is VerificationParameter2, PressureVerification and
        /// CO2HumidityVerification, and 3750 is both VerificationParameter3 and
        /// HumidityVerification, so a number alone does not identify the name.
        /// </summary>
        public static readonly int VerificationParameter2 = 3722;

        public static readonly int VerificationParameter3 = 3750;

        public static readonly int PressureVerification = 3722;

        public static readonly int HumidityVerification = 3750;

        /// <summary>
        /// Each P1 and P2 entry is its base number plus 2 and plus 4, as in pressure 3722, 3724 and
        /// 3726; the CO2 group follows the same steps from 3708 and 3722, which makes its humidity
        /// entries equal to the pressure entries here.
        /// </summary>
        public static readonly int PressureVerificationP1 = 3724;

        public static readonly int HumidityVerificationP1 = 3752;

        public static readonly int PressureVerificationP2 = 3726;

        public static readonly int HumidityVerificationP2 = 3754;

        // CO2 calibration
        public static readonly int CO2PressureVerification = 3708;

        public static readonly int CO2HumidityVerification = 3722;

        public static readonly int CO2PressureVerificationP1 = 3710;

        public static readonly int CO2HumidityVerificationP1 = 3724;

        public static readonly int CO2PressureVerificationP2 = 3712;

        public static readonly int CO2HumidityVerificationP2 = 3726;

        public static readonly int SensorParameter9 = 3370;

        public static readonly int Parameter10AmountOfCalibrationPoints = 3402;

        public static readonly int PressureValueCp1 = 10560;

        /// <summary>
        /// Each Cp2 value is its Cp1 value plus 720 (11280 − 10560 and 11312 − 10592), the same
        /// number as OfflineCorrelationPointOffset below.
        /// </summary>
        public static readonly int PressureValueCp2 = 11280;

        /// <summary>
        /// The Electricity and ElectricityEcs entries all lie between 4352 and 4414 and are all
        /// even.
        /// </summary>
        public static readonly int ElectricityInterfaceName = 4352;

        public static readonly int ElectricityModi = 4360;

        public static readonly int ElectricityAllowedPmCs = 4362;

        public static readonly int ElectricityCurrentPmCs = 4364;

        public static readonly int ElectricityConstraints = 4366;

        public static readonly int ElectricityMeasurementUnit = 4376;

        public static readonly int ElectricityMeasurementValue = 4378;

        public static readonly int ElectricityValueForTest = 4384;

        public static readonly int ElectricityWarningMessages = 4386;

        public static readonly int FakeRegisterSelectedFixedValue = 1027;

        public static readonly int ElectricityEcsInterfaceLimitations = 4394;

        public static readonly int ElectricityEcsValuesAndParams = 4398;

        public static readonly int ElectricityEcsFixedValue = 4404;

        public static readonly int ElectricityEcsWarningMessages = 4406;

        public static readonly int ElectricityCurrentValues = 4414;

        public static readonly int OfflineCorrelationName = 44400;

        public static readonly int OfflineCorrelationUnit = 10274;

        public static readonly int OfflineCorrelationPointStatus = 10312;

        public static readonly int OfflineCorrelationTransmissionValue = 10662;

        public static readonly int OfflineCorrelationReflectionValue = 10694;

        public static readonly int OfflineCorrelationAssignedValue = 10374;

        public static readonly int OfflineCorrelationPointTemperature = 10406;

        public static readonly int OfflineCorrelationPointOffset = 720;

        public static readonly int DencyteeCalibrationActiveSet = 41228;

        public static readonly int DefaultOfflineCorrelationNameBase = 44454;

        /// <summary>
        /// The three BaseCapHistory numbers are 2 apart, just above CapHistoryCounter at 3648.
        /// </summary>
        public static readonly int BaseCapHistoryRefNumber = 3655;

        public static readonly int BaseCapHistorySerialNumber = 3657;

        public static readonly int BaseCapHistoryTimestamp = 3659;

        public static readonly int CapHistoryCounter = 3648;

        /// <summary>
        /// Ref, Name, WorkLot, LotDate and SerialNumber for the adapter are 16 apart, from 46938 to
        /// 47002, while FirmwareVersion sits lower at 46810.
        /// </summary>
        public static readonly int ArcWiAdapterName = 46954;

        public static readonly int ArcWiAdapterWorkLot = 46970;

        public static readonly int ArcWiAdapterRef = 46938;

        public static readonly int ArcWiAdapterLotDate = 46986;

        public static readonly int ArcWiAdapterSerialNumber = 47002;

        public static readonly int ArcWiAdapterFirmwareVersion = 46810;

        /// <summary>
        /// The four FakeRegisterArcWi entries are 2 apart, from 46619 to 46625.
        /// </summary>
        public static readonly int FakeRegisterArcWiAnalogOutputNr = 46619;

        public static readonly int FakeRegisterArcWiPcsValue = 46621;

        public static readonly int FakeRegisterArcWiAcceptableTolerance = 46623;

        public static readonly int FakeRegisterArcWiSelectedFixedValue = 46625;

        public static readonly int CalibrationUnit = 10324;

        public static readonly int ProductCalibrationUnit = 13924;
    }
}
