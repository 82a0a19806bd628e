/*
 * Holds at most one UwpSensorScanData for a radio address. It is created on the first valid
 * advertising frame and fed every later valid one, while invalid frames are dropped before
 * reaching it. Until that first frame, GetSensorScanData returns null and IsArcWi3G returns false.
 */
using Arc.Communication.Common.Data;

namespace Arc.Communication.Uwp.Ble
{
    public class UwpSensorScanDataFacade
    {
        private UwpSensorScanData _sensorScanData;
        private readonly ulong _rfAddress;

        public UwpSensorScanDataFacade(ulong rfAddress)
        {
            _rfAddress = rfAddress;
        }

        public UwpSensorScanData GetSensorScanData()
        {
            return _sensorScanData;
        }

        /// <summary>
        /// Matches identity by reference, serial and extension number once an extended frame was
        /// parsed, and otherwise by measuring point and sensor type.
        /// </summary>
        public bool IsConnected(SensorScanData sensor)
        {
            if (_sensorScanData == null)
            {
                return false;
            }

            if (_sensorScanData.HasExtendedAdvData)
            {
                return string.Equals(_sensorScanData.RawReferenceNumber, sensor.RawReferenceNumber)
                       && string.Equals(_sensorScanData.RawSerialNumber, sensor.RawSerialNumber)
                       && string.Equals(_sensorScanData.RawExtensionNumber, sensor.RawExtensionNumber);
            }

            return string.Equals(_sensorScanData.MeasuringPoint, sensor.MeasuringPoint)
                   && string.Equals(_sensorScanData.SensorType, sensor.SensorType);
        }

        public void UpdateScanDataHandler(byte[] advData)
        {
            if (UwpSensorScanData.IsValidSensorAdvertiserData(advData))
            {
                if (_sensorScanData == null)
                {
                    _sensorScanData = new UwpSensorScanData(_rfAddress);
                }
                _sensorScanData.SetAdvScanData(advData);
            }
        }

        public static bool IsValidSensorAdvertiserData(byte[] advData)
        {
            return UwpSensorScanData.IsValidSensorAdvertiserData(advData);
        }

        public bool IsArcWi3G()
        {
            return _sensorScanData != null && _sensorScanData.IsArcWi3G;
        }

        /// <summary>
        /// Requires a valid frame to have been handled first, because _sensorScanData is only
        /// created in UpdateScanDataHandler.
        /// </summary>
        public void UpdateStrength(short strength)
        {
            _sensorScanData.Strength = strength;
        }
    }
}
