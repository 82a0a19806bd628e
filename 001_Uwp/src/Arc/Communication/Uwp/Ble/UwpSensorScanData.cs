/*
 * Builds up one Bluetooth sensor's identity and measurements from advertising frames in three
 * formats, and reports when enough has arrived to use it. SetAdvScanData first runs a model check
 * on the first byte, then hands the frame to at most one parser, tried in order. The BLE 5.0
 * extended frame carries everything in one large frame. BLE 5.0 legacy uses package types 2–5,
 * each filling one part. BLE 4.0 legacy carries one Modbus register per frame. The parsers write
 * into the inherited fields and set per-part flags. A change of identity, measuring point or
 * available-PMC mask clears all flags, so ScanDataComplete waits for a fresh full set. The
 * available-PMC bit mask decides which measurement slots later bytes map to, so it has to be
 * parsed before values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;

namespace Arc.Communication.Uwp.Ble
{
    public class UwpSensorScanData : SensorScanData
    {
        /// <summary>
        /// Bit mask of available PMCs, kept to the low six bits, so bit 0 is PMC1 and bit 5 is
        /// PMC6; zero means no mask yet and makes packages 4 and 5 be ignored.
        /// </summary>
        private uint _ePmcsAvailableStatus;
        /// <summary>
        /// Environment.TickCount in milliseconds at the last extended or legacy advertising frame;
        /// SetScanData does not update it.
        /// </summary>
        private long _lastAdvertisingDataReceivedTimestamp;
        /// <summary>
        /// Set when any frame of at least three bytes has a nonzero first byte; nothing in this
        /// class clears it.
        /// </summary>
        private bool _bIsArcWi3G;
        private bool _bHasExtendedAdvData;
        /// <summary>
        /// Set by any BLE 5.0 legacy frame; it makes ScanDataComplete judge the BLE 5.0 legacy part
        /// flags rather than the BLE 4.0 ones.
        /// </summary>
        private bool _bHasExtBle50LegacyMainAdvData;
        /// <summary>
        /// Set by any BLE 4.0 legacy frame; it selects the four register part flags in
        /// ScanDataComplete.
        /// </summary>
        private bool _bHasExtLegacyAdvData;
        /// <summary>
        /// Set only when isExtended is true and, for the two text registers, only when the value
        /// matched what was already held.
        /// </summary>
        private bool _bHasExtLegacyMEASURINGPOINTRegister;
        private bool _bHasExtLegacyPMCDESCRIPTIONRegister;
        private bool _bHasExtLegacyPMC1DATARegister;
        private bool _bHasExtLegacyPMC6DATARegister;
        /// <summary>
        /// Set by BLE 5.0 legacy packages 2, 3, 4 and 5 respectively.
        /// </summary>
        private bool _bHasBle50LegacyReferenceNumber;
        private bool _bHasBle50LegacyMeasuringPoint;
        private bool _bHasBle50LegacyPmcDescription;
        private bool _bHasBle50LegacyPmcValues;
        /// <summary>
        /// True demands all four part flags in ScanDataComplete, false accepts any one of them; it
        /// starts true, the public ResetScanDataReception sets it false, and every internal reset
        /// on changed data sets it back to true.
        /// </summary>
        private bool _resetScanDataReception = true;
        
        /// <summary>
        /// Register numbers that BLE 4.0 frames carry in bytes 1–2; only these four are parsed, and
        /// frames with any other register are rejected by validation.
        /// </summary>
        protected const int QuasavelSensorsModbusMeasuringPointRegister = 1599;
        protected const int QuasavelSensorsModbusPmc1DescriptionRegister = 2079;
        protected const int QuasavelSensorsModbusPmc1Register = 2089;
        protected const int QuasavelSensorsModbusPmc6Register = 2409;
        
        /// <summary>
        /// Fixes the communication type to Bluetooth and stores the address as bytes through
        /// Helper.ULongToByteArray.
        /// </summary>
        public UwpSensorScanData(ulong rfAddress)
        {
            CommunicationType = CommunicationType.Bluetooth;
            RfAddress = Helper.ULongToByteArray(rfAddress);
        }
        
        public bool HasExtendedAdvData => _bHasExtendedAdvData;

        public long LastAdvertisingDataReceivedTimestamp => _lastAdvertisingDataReceivedTimestamp;

        public bool IsArcWi3G => _bIsArcWi3G;

        /// <summary>
        /// A successful extended frame is complete on its own. Otherwise the BLE 5.0 legacy group
        /// is checked before the BLE 4.0 group, so a sensor that sent both formats is judged on its
        /// BLE 5.0 parts. Example: after a measuring point change all four legacy parts must arrive
        /// again, but after an outside call to ResetScanDataReception one refreshed package is
        /// enough.
        /// </summary>
        public bool ScanDataComplete()
        {
            if (_bHasExtendedAdvData)
            {
                return true;
            }

            if (_bHasExtBle50LegacyMainAdvData)
            {
                if (_resetScanDataReception)
                {
                    return _bHasBle50LegacyReferenceNumber && _bHasBle50LegacyMeasuringPoint && _bHasBle50LegacyPmcDescription && _bHasBle50LegacyPmcValues;
                }

                return _bHasBle50LegacyReferenceNumber || _bHasBle50LegacyMeasuringPoint || _bHasBle50LegacyPmcDescription || _bHasBle50LegacyPmcValues;
            }

            if (_bHasExtLegacyAdvData)
            {
                if (_resetScanDataReception)
                {
                    return _bHasExtLegacyMEASURINGPOINTRegister && _bHasExtLegacyPMCDESCRIPTIONRegister && _bHasExtLegacyPMC1DATARegister && _bHasExtLegacyPMC6DATARegister;
                }

                return _bHasExtLegacyMEASURINGPOINTRegister || _bHasExtLegacyPMCDESCRIPTIONRegister || _bHasExtLegacyPMC1DATARegister || _bHasExtLegacyPMC6DATARegister;
            }

            return false;
        }

        /// <summary>
        /// Clears every part flag and format flag so that later frames rebuild the completion
        /// state; measurements, measuring point and identity are left as they are. Setting
        /// _resetScanDataReception false here lets one fresh part satisfy ScanDataComplete, unless
        /// an internal caller sets it back to true right after.
        /// </summary>
        public void ResetScanDataReception()
        {
            _resetScanDataReception = false;
            _bHasExtLegacyMEASURINGPOINTRegister = false;
            _bHasExtLegacyPMCDESCRIPTIONRegister = false;
            _bHasExtLegacyPMC1DATARegister = false;
            _bHasExtLegacyPMC6DATARegister = false;
            _bHasBle50LegacyReferenceNumber = false;
            _bHasBle50LegacyMeasuringPoint = false;
            _bHasBle50LegacyPmcDescription = false;
            _bHasBle50LegacyPmcValues = false;
            _bHasExtendedAdvData = false;
            _bHasExtBle50LegacyMainAdvData = false;
            _bHasExtLegacyAdvData = false;
        }

        /// <summary>
        /// Scan responses are read only as BLE 4.0 register frames with isExtended false, so they
        /// update values but never set completion flags.
        /// </summary>
        public void SetScanData(byte[] data)
        {
            // Cannot retrieve as much data via extended advertiser data, so there is no extended scanner data anymore
            ParseScanDataModbusRegisters(data, false);
        }

        /// <summary>
        /// The model check runs on every frame. The format checks then go from the strictest to the
        /// loosest, and a frame matching none of them changes nothing else.
        /// </summary>
        public void SetAdvScanData(byte[] data)
        {
            ParseScanResponseBase(data);
            
            if (IsValidBle50ExtendedSensorAdvertiserData(data))
            {
                SetAdvScanDataBle50Extended(data);
            }
            else if (IsValidBle50LegacySensorAdvertiserData(data))
            {
                SetAdvScanDataBle50Legacy(data);
            }
            else if (IsValidBle40LegacySensorAdvertiserData(data))
            {
                SetAdvScanDataBle40Legacy(data);
            }
        }

        /// <summary>
        /// Needs at least three bytes. Frames that pass the BLE 5.0 checks always have a nonzero
        /// first byte (1 for extended, package types 2–5 for legacy), so they set the flag, while
        /// BLE 4.0 frames start with 0.
        /// </summary>
        private void ParseScanResponseBase(byte[] data)
        {
            // Manufacturer specific data
            const int modelIdOffset = 0;

            if (data.Length < (modelIdOffset + 1) + 2)
            {
                return;
            }

            if (data[modelIdOffset] > 0)
            {
                _bIsArcWi3G = true;
            }
        }

        /// <summary>
        /// The timestamp is taken before parsing, so it advances even when parsing fails; any
        /// exception, such as a read past the end, leaves _bHasExtendedAdvData false.
        /// </summary>
        private void SetAdvScanDataBle50Extended(byte[] data)
        {
            _lastAdvertisingDataReceivedTimestamp = Environment.TickCount;

            try
            {
                // Resets all part flags when the reference, extension or serial number differs
                // from before, which includes the first frame.
                ParseScanDataSensorNumbers(data);

                SensorType = UniqueSensorIdLookupTable.GetSensorType(RawReferenceNumber, RawExtensionNumber);
                // An unknown reference and extension pair stops here without reading status,
                // values or setting the extended flag.
                if (SensorType == null)
                {
                    return;
                }
                
                // SENSOR_NUMBER[0..15]                    - ASCII[16]
                // SENSOR_NUMBER_EXTENSION_8_BYTES[0..4]   - BYTE[4];
                // PMC_REFERENCE_NUMBER[0..15]             - ASCII[16]     => SensorType
                // SENSOR_NUMBER_8_BYTES[0..8]             - UINT64

                // PMC_STATUS                              - UINT32        => PmcStatus
                // WARNING_ACTIVE[0..3]                    - UINT32[4]     => WarningAct
                // ERROR_ACTIVE[0..3]                      - UINT32[4]     => ErrorAct
                // PMCS_AVAILABLE_STATUS                   - 3-13 bits     => PmcsAvailableStatus
                // MEASURING_POINT_LEN                     - BYTE[1]
                // MEASURING_POINT[0..999]                 - ASCII[MPL]    (not in [], therefore MPL parameter is missing)

                // PMC1_DESCRIPTION                        - ASCII[16]     => SensorType
                // PMC1_UNIT                               - BYTE
                // PMC1_VALUE                              - FLOAT         => Measurement.Value
                // PMC1_STATUS                             - UINT16        => PmcStatus
                // PMC1_MIN                                - FLOAT         => Measurement.Min
                // PMC1_MAX                                - FLOAT         => Measurement.Max

                // PMC2_DESCRIPTION                        - ASCII[16]     => SensorType
                // PMC2_UNIT                               - BYTE          => Measurement.Unit
                // PMC2_VALUE                              - FLOAT         => Measurement.Value
                // PMC2_STATUS                             - UINT16        => PmcStatus
                // PMC2_MIN                                - FLOAT         => Measurement.Min
                // PMC2_MAX                                - FLOAT         => Measurement.Max

                // PMC3_DESCRIPTION                        - ASCII[16]     => SensorType
                // PMC3_UNIT                               - BYTE          => Measurement.Unit
                // PMC3_VALUE                              - FLOAT         => Measurement.Value
                // PMC3_STATUS                             - UINT16        => PmcStatus
                // PMC3_MIN                                - FLOAT         => Measurement.Min
                // PMC3_MAX                                - FLOAT         => Measurement.Max

                // PMC4_DESCRIPTION                        - ASCII[16]     => SensorType
                // PMC4_UNIT                               - BYTE          => Measurement.Unit
                // PMC4_VALUE                              - FLOAT         => Measurement.Value
                // PMC4_STATUS                             - UINT16        => PmcStatus
                // PMC4_MIN                                - FLOAT         => Measurement.Min
                // PMC4_MAX                                - FLOAT         => Measurement.Max

                // MEASURING_POINT[0..15]                  - ASCII[16]     => MeasuringPoint (MEASURING_POINT_LEN is not used here)
                MeasuringPoint = Helper.GetSensorEncoding().GetString(data, 14, 16).Trim();

                // Fixed offsets follow the layout above: 14–29 measuring point, 30–33 status,
                // 34–49 warnings, 50–65 errors, 66–69 available mask, PMC slots from 70.
                PmcStatus = ParseUInt32(data, 30);
                CopyTo(data, 34u, WarningAct);
                CopyTo(data, 50u, ErrorAct);

                // Only six bits are kept, one per PMC; for example a raw value of 0x45 becomes
                // 0x05, meaning PMC1 and PMC3.
                _ePmcsAvailableStatus = ParseUInt32(data, 66) & 0x3F;

                const int pmc1Offset = 70;

                // Walks mask bits 0–5; the available PMCs occupy packed 8-byte slots from byte 70
                // in bit order.
                ParseScanDataPmcs(data, pmc1Offset, 0, 6);

                _bHasExtendedAdvData = true;
            }
            catch (Exception)
            {
                _bHasExtendedAdvData = false;
            }
        }

        /// <summary>
        /// Does nothing while extended data is held. The low four bits of byte 0 give the package
        /// type. The format flag and timestamp are set even if the package is then skipped for
        /// length or for a missing mask.
        /// </summary>
        private void SetAdvScanDataBle50Legacy(byte[] data)
        {
            if (_bHasExtendedAdvData)
            {
                // never overwrite Extended Ble50 device data
                return;
            }
            _bHasExtBle50LegacyMainAdvData = true;
            _lastAdvertisingDataReceivedTimestamp = Environment.TickCount;

            int packageType = data[0] & 0xF;

            try
            {
                switch (packageType)
                {
                    case 2:
                        SetAdvScanDataBle50LegacyPackage2(data);
                        break;
                    case 3:
                        SetAdvScanDataBle50LegacyPackage3(data);
                        break;
                    case 4:
                        SetAdvScanDataBle50LegacyPackage4(data);
                        break;
                    case 5:
                        SetAdvScanDataBle50LegacyPackage5(data);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                return;
            }

        }

        /// <summary>
        /// Identity comes from bytes 1–12 and the mask from bytes 13–16. A mask change after a
        /// nonzero mask resets all parts and demands the full set again, while the first mask
        /// (previous value zero) does not.
        /// </summary>
        private void SetAdvScanDataBle50LegacyPackage2(byte[] data)
        {
            // package type 2: PMC_REFERENCE_NUMBER and PMCs_AVAILABLE_STATUS
            if (!HasMinLength(data, 20)) { return; }

            try
            {
                ParseScanDataSensorNumbers(data);

                SensorType = UniqueSensorIdLookupTable.GetSensorType(RawReferenceNumber, RawExtensionNumber);

                // To cope with possible gateway reset we need to clear previous data, otherwise measurements are displayed with wrong info
                // Example for data: old data were pressure, new values are pressure difference. Pmc2 value then points to the old pressure info, etc.
                uint previousPmcsAvailableStatus = _ePmcsAvailableStatus;
                _ePmcsAvailableStatus = ParseUInt32(data, 13) & 0x3F;
                if (previousPmcsAvailableStatus != 0 && previousPmcsAvailableStatus != _ePmcsAvailableStatus)
                {
                    ResetScanDataReception();
                    // Restored to true after the reset so that all four parts have to arrive again
                    // before ScanDataComplete returns true.
                    _resetScanDataReception = true;
                }

                // Set even when the lookup found no sensor type; only an exception skips it.
                _bHasBle50LegacyReferenceNumber = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Reads 16 bytes from byte 1. A change from a non-empty previous value triggers the reset,
        /// but the new value is kept and its flag still set, so this package already counts toward
        /// the fresh set.
        /// </summary>
        private void SetAdvScanDataBle50LegacyPackage3(byte[] data)
        {
            // MEASURING_POINT
            // MEASURING_POINT[0..15] - ASCII[16] => MeasuringPoint
            if (!HasMinLength(data, 20)) { return; }

            try
            {
                string previousMeasuringPoint = MeasuringPoint ?? String.Empty;

                MeasuringPoint = Helper.GetSensorEncoding().GetString(data, 1, 16).Trim();
                if (!String.IsNullOrEmpty(previousMeasuringPoint) && !String.Equals(previousMeasuringPoint, MeasuringPoint))
                {
                    ResetScanDataReception();
                    _resetScanDataReception = true;
                }

                _bHasBle50LegacyMeasuringPoint = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Needs a nonzero mask from an earlier package 2. Reads the status from bytes 1–4, then
        /// the first three available PMCs in 5-byte slots from byte 5.
        /// </summary>
        private void SetAdvScanDataBle50LegacyPackage4(byte[] data)
        {
            // PMC Status and the first PMC values
            if (!HasMinLength(data, 20) || !HasPMC()) { return; }

            try
            {
                PmcStatus = ParseUInt32(data, 1);
                ParseScanDataPmcsExt(data, 5, 0, 3);

                _bHasBle50LegacyPmcDescription = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Reads the available PMCs after the first three from byte 5. Example with mask 0x3B
        /// (PMC1, 2, 4, 5, 6): package 4 fills PMC1, 2 and 4, and package 5 skips those and fills
        /// PMC5 and 6.
        /// </summary>
        private void SetAdvScanDataBle50LegacyPackage5(byte[] data)
        {
            // PMC Value, Min, Max, Unit (no status information in this Package)
            if (!HasMinLength(data, 20) || !HasPMC()) { return; }

            try
            {
                ParseScanDataPmcsExt(data, 5, 3, 6);

                _bHasBle50LegacyPmcValues = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private static bool HasMinLength(byte[] data, int minLength)
        {
            if (data.Length < minLength)
            {
                return false;
            }
            return true;
        }

        private bool HasPMC()
        {
            if (_ePmcsAvailableStatus == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Yields to extended data just like the BLE 5.0 legacy path; each frame holds one Modbus
        /// register and is parsed with isExtended true.
        /// </summary>
        private void SetAdvScanDataBle40Legacy(byte[] data)
        {
            if (_bHasExtendedAdvData)
            {
                // never overwrite Extended Ble50 device data
                return;
            }
            _bHasExtLegacyAdvData = true;

            _lastAdvertisingDataReceivedTimestamp = Environment.TickCount;

            ParseScanDataModbusRegisters(data, true);
        }

        /// <summary>
        /// The register number comes from bytes 1–2 through Helper.ByteArrayToUShort; null, frames
        /// under three bytes and unknown registers do nothing.
        /// </summary>
        private void ParseScanDataModbusRegisters(byte[] data, bool isExtended)
        {
            if (data == null || data.Length < 3)
            {
                return;
            }

            int register = Helper.ByteArrayToUShort(data, 1);

            switch (register)
            {
                case QuasavelSensorsModbusMeasuringPointRegister:
                    ParseMeasuringPoint(data, isExtended);
                    break;
                case QuasavelSensorsModbusPmc1DescriptionRegister:
                    ParseSensorType(data, isExtended);
                    break;
                case QuasavelSensorsModbusPmc1Register:
                    ParseScanDataPmcRegister(1, data, isExtended);
                    break;
                case QuasavelSensorsModbusPmc6Register:
                    ParseScanDataPmcRegister(6, data, isExtended);
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Decodes 16 bytes from byte 3. A differing, non-empty old value triggers a reset and
        /// leaves the flag false, so the new value must arrive a second time before it counts. A
        /// first or matching value sets the flag when isExtended is true.
        /// </summary>
        private void ParseMeasuringPoint(byte[] data, bool isExtended)
        {
            const int startIndex = 3;
            const int length = 16;
            string measuringPoint = Helper.ByteArrayFromModbusRegisterToEncodedString(data, startIndex, length);
            bool found = false;
            if (String.IsNullOrEmpty(MeasuringPoint) || String.Equals(MeasuringPoint, measuringPoint))
            {
                found = true;
            }
            else
            {
                ResetScanDataReception();
                _resetScanDataReception = true;
            }

            MeasuringPoint = measuringPoint;
            _bHasExtLegacyMEASURINGPOINTRegister = isExtended && found;
        }

        /// <summary>
        /// Uses the same matching rule as ParseMeasuringPoint, applied to the PMC1 description
        /// register and SensorType.
        /// </summary>
        private void ParseSensorType(byte[] data, bool isExtended)
        {
            const int startIndex = 3;
            const int length = 16;
            string pmcDescription = Helper.ByteArrayFromModbusRegisterToEncodedString(data, startIndex, length);

            bool found = false;
            if (String.IsNullOrEmpty(SensorType) || String.Equals(SensorType, pmcDescription))
            {
                found = true;
            }
            else
            {
                ResetScanDataReception();
                _resetScanDataReception = true;
            }
            SensorType = pmcDescription;
            _bHasExtLegacyPMCDESCRIPTIONRegister = isExtended && found;
        }
        
        /// <summary>
        /// Ignored while SensorType is null. The 20-byte frame holds the unit in byte 3, value in
        /// 4–7, status in 8–11, min in 12–15 and max in 16–19. Only PMC1 and PMC6 have part flags,
        /// and each is overwritten with isExtended every time.
        /// </summary>
        private void ParseScanDataPmcRegister(uint pmcIndex, byte[] data, bool isExtended)
        {
            if (SensorType == null) { return; }

            uint unit = Helper.ExtendUnitByte(data[3]);
            float value = ParseFloatEndianAdjusted(data, 4);
            PmcStatus = ParseUInt32EndianAdjusted(data, 8);
            float min = ParseFloatEndianAdjusted(data, 12);
            float max = ParseFloatEndianAdjusted(data, 16);
            
            SetMeasurement(pmcIndex, value, unit, min, max);
            
            if (pmcIndex == 1) { _bHasExtLegacyPMC1DATARegister = isExtended; }
            else if (pmcIndex == 6) { _bHasExtLegacyPMC6DATARegister = isExtended; }
        }

        /// <summary>
        /// Updates the entry with the same Number in place or appends a new one; entries for other
        /// PMCs stay.
        /// </summary>
        private void SetMeasurement(uint pmcIndex, float value, uint unit, float min, float max)
        {
            Measurement measurement = new Measurement(pmcIndex, value, unit, min, max);
            if (Measurements.Count == 0)
            {
                // first pmc
                Measurements.Add(measurement);
                return;
            }

            Measurement setMeasurement = Measurements.Find(x => x.Number == pmcIndex);
            if (setMeasurement == null)
            {
                Measurements.Add(measurement);
                return;
            }
            
            setMeasurement.Value = value;
            setMeasurement.Unit = unit;
            setMeasurement.Min = min;
            setMeasurement.Max = max;
        }

        /// <summary>
        /// The reference number is bytes 1–5, copied into an 8-byte buffer at index 3 on
        /// little-endian hosts and at 0 otherwise. The extension number is bytes 6–8, copied the
        /// same way into 4 bytes. The serial number is bytes 9–12. All three are stored as decimal
        /// strings.
        /// </summary>
        private void ParseScanDataSensorNumbers(byte[] data)
        {
            string prevRawReferenceNumber = RawReferenceNumber ?? String.Empty;
            string prevRawExtensionNumber = RawExtensionNumber ?? String.Empty;
            string prevRawSerialNumber = RawSerialNumber ?? String.Empty;

            const int deviceIdLength = 5;
            const int extensionLength = 4;

            // 1-5
            var referenceNumberBytes = new byte[8];
            Buffer.BlockCopy(data, 1, referenceNumberBytes, BitConverter.IsLittleEndian ? 3 : 0, deviceIdLength);
            ulong referenceNumber = Helper.ByteArrayToULong(referenceNumberBytes, 0);
            RawReferenceNumber = referenceNumber.ToString();

            // 6-8
            var extensionNumberBytes = new byte[extensionLength];
            Buffer.BlockCopy(data, 6, extensionNumberBytes, BitConverter.IsLittleEndian ? 1 : 0, extensionLength - 1);
            var extensionNumber = Helper.ByteArrayToUInt(extensionNumberBytes, 0);
            RawExtensionNumber = extensionNumber.ToString();

            // 9-12
            var bytesSerialNumber = new byte[4];
            Buffer.BlockCopy(data, 9, bytesSerialNumber, 0, 4);
            var serialNumber = Helper.ByteArrayToUInt(bytesSerialNumber, 0);
            RawSerialNumber = serialNumber.ToString();

            // When the previous strings were null or empty, a decimal number string always
            // differs, so the first parse always resets.
            if (!prevRawReferenceNumber.Equals(RawReferenceNumber) || !prevRawExtensionNumber.Equals(RawExtensionNumber) || !prevRawSerialNumber.Equals(RawSerialNumber))
            {
                ResetScanDataReception();
                _resetScanDataReception = true;
            }
        }
        
        /// <summary>
        /// Clears all measurements first, then gives each set mask bit in the range the next packed
        /// 8-byte slot. Example: an 86-byte frame with mask 0x07 reads PMC1 at 70 and PMC2 at 78,
        /// then stops because 86 − 8 &lt; 70 + 2 × 8.
        /// </summary>
        private void ParseScanDataPmcs(byte[] data, int startIndex, int startPmcOnOffset, int endPmcOnOffset)
        {
            Measurements.Clear();
            int measureIndex = 0;

            for (int i = startPmcOnOffset; i < endPmcOnOffset; i++)
            {
                if (((_ePmcsAvailableStatus >> i) & 0x01) != 0)
                {
                    if (data.Length - 8 < startIndex + measureIndex * 8) { break; }

                    uint pmcNumber = (uint) (i + 1);
                    Measurement measurement = ParseMeasurement(data, startIndex, measureIndex, pmcNumber);
                    SetMeasurement(pmcNumber, measurement.Value, measurement.Unit, measurement.Min, measurement.Max);
                    ++measureIndex;
                }
            }
        }

        /// <summary>
        /// Skips the first offset available PMCs, then reads at most maxVal in packed 5-byte slots.
        /// In a 20-byte frame the length check passes slots at 5, 10 and 15 and stops at 20, so at
        /// most three PMCs per package even when maxVal is 6.
        /// </summary>
        private void ParseScanDataPmcsExt(byte[] data, int startIndex, int offset, int maxVal)
        {
            // attention: only for legacy long range! Otherwise, pmc order and available pmcs are inconsistent!
            ClearLegacyBle50Pmcs();

            int measureIndex = 0;
            int pmcIndex = 0;

            for (int i = 0; i < 6; i++)
            {
                if (((_ePmcsAvailableStatus >> i) & 0x01) != 0)
                {
                    if (pmcIndex < offset)
                    {
                        ++pmcIndex;
                        continue;
                    }

                    if (measureIndex >= maxVal || data.Length - 5 < startIndex + measureIndex * 5) { break; }

                    uint pmcNumber = (uint) (i + 1);
                    Measurement measurement = ParseMeasurementForLegacyAdv(data, startIndex, measureIndex, pmcNumber);
                    SetMeasurement(pmcNumber, measurement.Value, measurement.Unit, measurement.Min, measurement.Max);

                    ++measureIndex;
                    ++pmcIndex;
                }
            }
        }

        /// <summary>
        /// Removes stored measurements whose mask bit is clear; any actual removal resets all parts
        /// and demands a full set.
        /// </summary>
        private void ClearLegacyBle50Pmcs()
        {
            for (uint i = 1; i <= 6; i++)
            {
                if (((_ePmcsAvailableStatus >> (int) (i - 1)) & 0x01) == 0)
                {
                    Measurement measurement = Measurements.Find(m => m.Number == i);
                    if (Measurements.Remove(measurement))
                    {
                        ResetScanDataReception();
                        _resetScanDataReception = true;
                    }
                }
            }
        }
        
        /// <summary>
        /// An 8-byte slot is a float value followed by a 32-bit unit; min and max stay 0.
        /// </summary>
        private static Measurement ParseMeasurement(byte[] data, int startIndex, int measureIndex, uint pmcIndex)
        {
            int pmcStart = startIndex + measureIndex * 8;
            float value = ParseFloat(data, pmcStart);
            int index = startIndex + measureIndex * 8 + 4;
            uint unit = ParseUInt32(data, index);
            return new Measurement(pmcIndex, value, unit, 0, 0);
        }

        /// <summary>
        /// A 5-byte slot is a unit byte, widened by Helper.ExtendUnitByte, followed by a float
        /// value; min and max stay 0.
        /// </summary>
        private static Measurement ParseMeasurementForLegacyAdv(byte[] data, int startIndex, int measureIndex, uint pmcIndex)
        {
            int pmcStart = startIndex + measureIndex * 5;
            
            uint unit = Helper.ExtendUnitByte(data[pmcStart]);
            float value = ParseFloat(data, pmcStart + 1);
            
            return new Measurement(pmcIndex, value, unit, 0, 0);
        }

        /// <summary>
        /// Replaces the contents of destination with four consecutive 32-bit values, so a start of
        /// 34 covers bytes 34–49.
        /// </summary>
        private static void CopyTo(byte[] source, uint startIndex, ICollection<uint> destination)
        {
            destination.Clear();

            int currentIndex = (int) startIndex;
            for (int i = 0; i < 4; i++)
            {
                destination.Add(ParseUInt32(source, currentIndex));
                currentIndex += 4;
            }
        }

        public static bool IsValidSensorAdvertiserData(byte[] advData)
        {
            return IsValidBle50ExtendedSensorAdvertiserData(advData) ||
                   IsValidBle50LegacySensorAdvertiserData(advData) ||
                   IsValidBle40LegacySensorAdvertiserData(advData);
        }

        /// <summary>
        /// Needs at least 86 bytes and a first byte of 1; 86 equals the PMC area start 70 plus two
        /// 8-byte slots.
        /// </summary>
        public static bool IsValidBle50ExtendedSensorAdvertiserData(byte[] advData)
        {
            return advData.Length >= 86 && advData[0] == 0x01;
        }

        /// <summary>
        /// Only three bytes and a package type of 2–5 in the low nibble are required here; the
        /// package parsers then skip frames under 20 bytes.
        /// </summary>
        public static bool IsValidBle50LegacySensorAdvertiserData(byte[] advData)
        {
            if (advData.Length < 3)    // min length
            {
                return false;
            }

            int packageType = advData[0] & 0xF;

            return IsValidBle50LegacyAdvertiserPackageType(packageType);
        }

        /// <summary>
        /// Push-mode frames start with 0 and are 3–20 bytes long. Text registers need 16 bytes
        /// after the 3-byte header (19, or 20 in total), and PMC registers need the full 20-byte
        /// layout.
        /// </summary>
        public static bool IsValidBle40LegacySensorAdvertiserData(byte[] advData)
        {
            if (advData.Length < 3    // min length
                || advData.Length > 20 // max length
                || advData[0] != 0x00) // push mode
            {
                return false;
            }

            int register = Helper.ByteArrayToUShort(advData, 1);

            switch (register)
            {
                case QuasavelSensorsModbusMeasuringPointRegister:
                    return advData.Length == 19 || advData.Length == 20;
                case QuasavelSensorsModbusPmc1DescriptionRegister:
                    return advData.Length == 19 || advData.Length == 20;
                case QuasavelSensorsModbusPmc1Register:
                    return advData.Length == 20;
                case QuasavelSensorsModbusPmc6Register:
                    return advData.Length == 20;
                default:
                    return false;
            }
        }

        // valid BLE 5.0 "Package Type"s (only lower 4 bits are relevant)
        private static bool IsValidBle50LegacyAdvertiserPackageType(int ePackageType)
        {
            switch (ePackageType)
            {
                case 2: // PMC_REFERENCE_NUMBER and PMCs_AVAILABLE_STATUS
                case 3: // MEASURING_POINT
                case 4: // PMC_STATUS and PMC values
                case 5: // PMC_VALUE, PMC_UNIT
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Buffer.BlockCopy throws when the range runs past the end of srcData, so a short frame
        /// fails here rather than yielding partial bytes.
        /// </summary>
        private static byte[] GetSubBytes(byte[] srcData, int startIndex, int length)
        {
            var subBytes = new byte[length];
            Buffer.BlockCopy(srcData, startIndex, subBytes, 0, length);
            return subBytes;
        }

        /// <summary>
        /// Converts four bytes through Helper with no byte exchange; this and ParseUInt32 serve the
        /// BLE 5.0 frames.
        /// </summary>
        private static float ParseFloat(byte[] data, int startIndex)
        {
            return Helper.ByteArrayToFloat(GetSubBytes(data, startIndex, 4), 0);
        }

        private static uint ParseUInt32(byte[] data, int startIndex)
        {
            return Helper.ByteArrayToUInt(GetSubBytes(data, startIndex, 4), 0);
        }

        /// <summary>
        /// Same as ParseFloat, but the four bytes first pass through
        /// Helper.ExchangeByteArrayPairwise; this and the next method serve BLE 4.0 register frames
        /// only.
        /// </summary>
        private static float ParseFloatEndianAdjusted(byte[] data, int startIndex)
        {
            return Helper.ByteArrayToFloat(Helper.ExchangeByteArrayPairwise(GetSubBytes(data, startIndex, 4), 0, 4), 0);
        }

        private static uint ParseUInt32EndianAdjusted(byte[] data, int startIndex)
        {
            return Helper.ByteArrayToUInt(Helper.ExchangeByteArrayPairwise(GetSubBytes(data, startIndex, 4), 0, 4), 0);
        }
    }
}
