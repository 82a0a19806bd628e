/*
 * Runs a sensor firmware update over register reads and writes. ExecuteFwOperation connects to a
 * disconnected sensor and reads the running firmware and bootloader version strings. It then sets
 * an operator code, loads the hex file into per-special-function byte buffers and checks them with
 * FirmwareValidator. Unless only validation is asked for, it flashes the buffers through
 * FlashPackages and reads the new version back. The buffers live in _data and the layout flag in
 * _isLayoutAndro; ExecuteFwOperation fills both before FlashPackages reads them. Every step
 * returns an integer code where 0 means success, carried out in a SensorFirmwareUpdateResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Fw;
using Arc.Communication.Uwp.Ble;

namespace Arc.Communication.Uwp.Fw
{
    /// <summary>
    /// One instance keeps per-run state in _data and _isLayoutAndro, so overlapping
    /// ExecuteFwOperation calls on the same instance would overwrite each other's buffers.
    /// </summary>
    public class SensorFwUpdater
    {
        /// <summary>
        /// The two version registers are read with a count of 8, and the result is decoded into a
        /// 16-character string (two characters per register).
        /// </summary>
        public const int QuasavelSensorsModbusFwVersion = 1032;
        public const int QuasavelSensorsModbusFwBootloaderVersion = 1048;
        public const int QuasavelSensorsModbusSetOperatorCode = 4288;
        private readonly Dictionary<OperatorLevel, string> _operatorLevelToPassword = new Dictionary<OperatorLevel, string>();
        /// <summary>
        /// Keys are the only firmware version strings that ExecuteFwOperation accepts for this
        /// update. Values are 3 shifted left by 4, 6 or 8 (48, 192, 768) or plain 3.
        /// SetOperatorLevel also looks its operatorLevel argument up in this table.
        /// </summary>
        private readonly Dictionary<string, uint> _fwTypeToSpecialFunction = new Dictionary<string, uint>();
        private readonly ISensor _sensor;
        private readonly ILoggingAdapter _logger;
        private readonly ILoggingFactory _loggingFactory;
        /// <summary>
        /// One byte buffer per special function, keyed by its number. It is rebuilt by each
        /// ExecuteFwOperation, filled from the file and consumed by FlashPackages, which flashes
        /// the entries in enumeration order.
        /// </summary>
        private Dictionary<uint, List<byte>> _data;
        /// <summary>
        /// True when character index 5 of the running firmware version is 'V'. It selects the
        /// three-entry flashing path over the single-entry path in both ExecuteFwOperation and
        /// FlashPackages.
        /// </summary>
        private bool _isLayoutAndro;
        private readonly IFileHandler _fileHandler;

        public SensorFwUpdater(ISensor sensor, IFileHandler fileHandler, ILoggingFactory loggingFactory)
        {
            _loggingFactory = loggingFactory;
            _logger = _loggingFactory.GetLoggingAdapter(GetType());
            _operatorLevelToPassword.Add(OperatorLevel.Operator1, "OP1");
            _operatorLevelToPassword.Add(OperatorLevel.Operator2, "OP2");
            _fwTypeToSpecialFunction.Add("AN 101 410", 3 << 4);
            _fwTypeToSpecialFunction.Add("AN 102 410", 3 << 6);
            _fwTypeToSpecialFunction.Add("AN 103 410", 3 << 8);
            _fwTypeToSpecialFunction.Add("FI 201 410", 3);
            _sensor = sensor;
            _fileHandler = fileHandler;
        }

        /// <summary>
        /// Returns a result whose code is 0 on success. Codes set here are: 108 if the sensor is
        /// already connected, 72 for a firmware version not in the table, 60 if the file does not
        /// open and 61 if the hex read fails. Other nonzero codes pass through unchanged from the
        /// sensor, SetOperatorLevel, the validator or FlashPackages.
        /// </summary>
        public async Task<SensorFirmwareUpdateResult> ExecuteFwOperation(bool onlyValidate, string filePath, string operatorLevel, uint operatorPassword, ProgressCallback progressCallback)
        {
            int res;
            // The sensor must start disconnected because this method owns the connection for the
            // whole run. Once Connect succeeds, the finally block disconnects on every exit,
            // including early returns.
            if (_sensor.IsConnected())
            {
                _logger.Error(LoggerStrings.ErrorFwUpdateStartedWhileDeviceNotReady);
                return new SensorFirmwareUpdateResult(108);
            }
            res = await _sensor.Connect(false);
            if (res != 0)
            {
                _logger.Error("[FwUpdate] Failed to connect, abort FwUpdateOperation");
                return new SensorFirmwareUpdateResult(res);
            }
            // Result starts at 0 here, so the onlyValidate return reports success while carrying
            // only PreviousFirmwareVersion.
            SensorFirmwareUpdateResult sensorFirmwareUpdateResult = new SensorFirmwareUpdateResult(res);
            try
            {
                _logger.Information("[FwUpdate] Reading firmware version");
                Tuple<int, byte[]> sensorFirmwareVersionResult = await _sensor.ReadRegister(QuasavelSensorsModbusFwVersion, 8U);
                if (sensorFirmwareVersionResult.Item1 != 0)
                {
                    _logger.Error("[FwUpdate] Error while reading firmware version: " + sensorFirmwareVersionResult.Item1);
                    return new SensorFirmwareUpdateResult(sensorFirmwareVersionResult.Item1);
                }
                string currentFirmwareVersionString = sensorFirmwareVersionResult.Item2.ByteArrayFromModbusRegisterToEncodedString(0, 16);
                sensorFirmwareUpdateResult.PreviousFirmwareVersion = currentFirmwareVersionString;
                _logger.Information("[FwUpdate] Reading firmware version result: " + currentFirmwareVersionString);
                // Only an exact match of the decoded version string with one of the four keys
                // continues. Anything else returns 72 before the operator code is set or the file
                // is opened.
                if (!_fwTypeToSpecialFunction.Keys.Any(((string fwType) => fwType.Equals(currentFirmwareVersionString))))
                {
                    _logger.Information(LoggerStrings.StepFwUpdateManualSudUpdateInProgress);
                    return new SensorFirmwareUpdateResult(72);
                }
                _logger.Information(LoggerStrings.StepFwUpdateSodUpdateInProgress);
                Tuple<int, byte[]> sensorBootLoaderVersionResult = await _sensor.ReadRegister(QuasavelSensorsModbusFwBootloaderVersion, 8U);
                if (sensorBootLoaderVersionResult.Item1 != 0)
                {
                    _logger.Error("[FwUpdate] Error while reading bootloader version");
                    return new SensorFirmwareUpdateResult(sensorBootLoaderVersionResult.Item1);
                }
                string bootLoaderVersionString = sensorBootLoaderVersionResult.Item2.ByteArrayFromModbusRegisterToEncodedString(0, 16);
                _logger.Information("[FwUpdate] Reading bootloader version result: " + bootLoaderVersionString);
                _logger.Debug("[FwUpdate] Set operator level: " + operatorLevel);
                res = await SetOperatorLevel(operatorLevel, operatorPassword);
                if (res != 0)
                {
                    _logger.Error("[FwUpdate] Error while setting operator code: " + res);
                    return new SensorFirmwareUpdateResult(res);
                }
                _logger.Debug("[FwUpdate] Operator level set: " + operatorLevel);
                // The length check keeps Substring in range; a string shorter than 6 characters
                // counts as the single-entry layout.
                _isLayoutAndro = currentFirmwareVersionString.Length >= 6 && currentFirmwareVersionString.Substring(5, 1) == "V";
                _data = new Dictionary<uint, List<byte>>();
                if (_isLayoutAndro)
                {
                    _logger.Information(LoggerStrings.StepFwUpdateSensorLayoutAndro);
                    // Special functions 1, 2 and 3 get empty buffers that the file read below
                    // fills, one per entry.
                    _data.Add(1U, new List<byte>());
                    _data.Add(2U, new List<byte>());
                    _data.Add(3U, new List<byte>());
                }
                else
                {
                    _logger.Information(LoggerStrings.StepFwUpdateSensorLayoutZeus);
                    // In this layout the single key is whatever the sensor's special function
                    // register reports. A read error returns its code before the file is opened.
                    Tuple<int, uint> spfTuple = await ReadSpecialFunctionTypeRegister();
                    if (spfTuple.Item1 != 0)
                        return new SensorFirmwareUpdateResult(spfTuple.Item1);
                    _data.Add(spfTuple.Item2, new List<byte>());
                }
                _logger.Information("[FwUpdate] Open file: " + filePath);
                if (!_fileHandler.OpenFile(filePath))
                {
                    _logger.Error("[FwUpdate] Failed to open file");
                    return new SensorFirmwareUpdateResult(60);
                }
                if (_isLayoutAndro)
                {
                    foreach (KeyValuePair<uint, List<byte>> keyValuePair in _data)
                    {
                        int key = (int)keyValuePair.Key;
                        // Keys of 128 and above are lowered by 128 before reading the file. For
                        // the keys 1 to 3 added above, the register equals the key.
                        uint register = (uint)((key < 128) ? key : (key - 128));
                        // FileReadHexBt fills the entry's list in place for that register. A false
                        // return on any entry stops with 61.
                        if (!_fileHandler.FileReadHexBt(register, keyValuePair.Value))
                        {
                            _logger.Error("[FwUpdate] Could not read file: FileReadHex");
                            return new SensorFirmwareUpdateResult(61);
                        }
                    }
                }
                else if (!_fileHandler.FileReadHexBt(_data.Keys.First(), _data.Values.First()))
                {
                    _logger.Error("[FwUpdate] Could not read file: FileReadHex");
                    return new SensorFirmwareUpdateResult(61);
                }
                // The rules check the loaded file against its name and both version strings read
                // earlier. Any nonzero rule result is returned unchanged and nothing is flashed.
                FirmwareValidator firmwareValidator = new FirmwareValidator(new FileInfo(filePath).Name, _fileHandler, bootLoaderVersionString, currentFirmwareVersionString, _loggingFactory);
                firmwareValidator.RegisterRules();
                res = firmwareValidator.RunRules();
                if (res != 0)
                    return new SensorFirmwareUpdateResult(res);
                _logger.Information(LoggerStrings.StepFwUpdatePackageValidationComplete);
                if (onlyValidate)
                    return sensorFirmwareUpdateResult;
                // From here on, a failure keeps PreviousFirmwareVersion in the result and only
                // Result carries the error code.
                res = await FlashPackages(operatorLevel, operatorPassword, progressCallback);
                if (res != 0)
                {
                    sensorFirmwareUpdateResult.Result = res;
                    return sensorFirmwareUpdateResult;
                }
                // Reconnecting lets the method read the version the sensor runs after the update.
                // The finally block disconnects this second connection too.
                _sensor.Disconnect();
                res = await _sensor.Connect(false);
                if (res != 0)
                {
                    _logger.Warning("[FwUpdate] Failed to reconnect after new firmware was transmitted: " + res);
                    sensorFirmwareUpdateResult.Result = res;
                    return sensorFirmwareUpdateResult;
                }
                Tuple<int, byte[]> sensorFirmwareReadTuple = await _sensor.ReadRegister(QuasavelSensorsModbusFwVersion, 8U);
                if (sensorFirmwareReadTuple.Item1 != 0)
                {
                    _logger.Error("[FwUpdate] Reading updated firmware version failed: " + sensorFirmwareReadTuple.Item1);
                    sensorFirmwareUpdateResult.Result = sensorFirmwareReadTuple.Item1;
                    return sensorFirmwareUpdateResult;
                }
                sensorFirmwareUpdateResult.NewFirmwareVersion = sensorFirmwareReadTuple.Item2.ByteArrayFromModbusRegisterToEncodedString(0, 16);
                sensorFirmwareUpdateResult.Result = 0;
                return sensorFirmwareUpdateResult;
            }
            finally
            {
                _sensor.Disconnect();
            }
        }

        /// <summary>
        /// Returns 0 or the first error met. During transfer, progress runs from 0 toward 90; after
        /// a successful transfer it steps from 90 to 99 while waiting for the sensor.
        /// </summary>
        private async Task<int> FlashPackages(string operatorLevel, uint operatorPassword, ProgressCallback progressCallback)
        {
            _logger.Information(LoggerStrings.StepFwUpdateSetupProgressCallback);
            int res = 0;
            if (_isLayoutAndro)
            {
                _logger.Information("[FwUpdate] Transmitting special function data");
                bool operatorLevelRestored = false;
                // totalBytes is the sum of all entries' buffer sizes and is the denominator for
                // overall progress. bytesSent is the share already finished.
                int totalBytes = 0;
                foreach (KeyValuePair<uint, List<byte>> keyValuePair in _data)
                    totalBytes += keyValuePair.Value.Count;
                int bytesSent = 0;
                int index = 0;
                foreach (KeyValuePair<uint, List<byte>> keyValuePair in _data)
                {
                    index++;
                    _logger.Debug("[FwUpdate] Special function entry: " + index.ToString());
                    res = await TransmitData(keyValuePair.Key, true);
                    // Only after the first entry has been written with verification is the sensor
                    // disconnected and reconnected (whatever that write answered). The operator
                    // level is then set again and the same special function is written without
                    // verification before its packages are sent.
                    if (index == 1)
                        res = _sensor.Disconnect();
                    if (res == 0 && index == 1)
                    {
                        _logger.Debug("[FwUpdate] Reconnecting to sensor");
                        // Connect is run through Task.Run and blocked on with Wait. Success is
                        // then judged by IsConnected, not by Connect's return value; a sensor that
                        // is not connected gives 108.
                        await Task.Run(() => _sensor.Connect(false).Wait());
                        if (_sensor.IsConnected())
                        {
                            _logger.Debug("[FwUpdate] Reconnected, restoring operator level");
                            operatorLevelRestored = true;
                            res = await SetOperatorLevel(operatorLevel, operatorPassword);
                            if (res == 0)
                            {
                                _logger.Debug("[FwUpdate] Operator level restored, selecting special function");
                                res = await TransmitData(keyValuePair.Key, false);
                            }
                        }
                        else
                        {
                            _logger.Error("[FwUpdate] Sensor not connected after reconnect");
                            res = 108;
                        }
                    }
                    // A failure of a later entry's verified write or of the reconnect step ends
                    // the loop before any packages of that entry are sent.
                    if (res != 0)
                        break;
                    _logger.Information("[FwUpdate] Start transmitting packages");
                    int packageCount = keyValuePair.Value.Count;
                    _logger.Debug("[FwUpdate] Special function: " + Enum.GetName(typeof(SpecialFunction), keyValuePair.Key));
                    if (_logger.IsFwUpdateEnhancedLoggingEnabled())
                    {
                        _logger.Debug("[FwUpdate] Package data begin");
                        ByteListLogger.LogByteList(_logger, "[FwUpdate] Package data", keyValuePair.Value);
                        _logger.Debug("[FwUpdate] Package data end");
                    }
                    try
                    {
                        // Progress scales this entry's byte count by the package percent, giving
                        // 90 times the overall byte fraction. For example, with totalBytes 720,
                        // bytesSent 0 and an entry of 360 bytes at percent 36: 360*36/90 is 144,
                        // and 90*144/720 reports 18.
                        res = await TransmitPackages(keyValuePair.Value.ToArray(), false, percent => progressCallback?.Invoke(90f * (bytesSent + packageCount * percent / 90f) / totalBytes));
                        if (res != 0)
                        {
                            _logger.Error("[FwUpdate] Transmitting packages failed for special function: " + Enum.GetName(typeof(SpecialFunction), keyValuePair.Key));
                            break;
                        }
                    }
                    finally
                    {
                        // Notifications are switched back on after each entry's transfer, also
                        // when TransmitPackages fails or throws.
                        _sensor.SupportNotifications = true;
                    }
                    // bytesSent grows only after an entry finishes without error, so the next
                    // entry's progress starts where this one ended.
                    bytesSent += keyValuePair.Value.Count;
                    _logger.Debug("[FwUpdate] Transmitting packages finished for special function: " + Enum.GetName(typeof(SpecialFunction), keyValuePair.Key));
                }
                // The finish function is written whenever the reconnect reached SetOperatorLevel,
                // even if a later step failed. Its result replaces res only when no earlier error
                // was set, so the first failure is the one reported.
                if (operatorLevelRestored)
                {
                    _logger.Debug("[FwUpdate] Finalizing special function transfer");
                    int finalizeResult = await TransmitData((uint)SpecialFunction.FwUpdateFinish, false);
                    if (res == 0)
                        res = finalizeResult;
                }
            }
            else
            {
                // Single-entry layout: special function 0 is written first, and the packages
                // follow only if that write returned 0. TransmitPackages' own 0 to 90 percent is
                // passed straight through, and a validation package is sent after the last
                // package.
                res = await ValidateOperatorLevel();
                if (res == 0)
                    res = await TransmitPackages(_data.Values.First().ToArray(), true, percent => progressCallback?.Invoke(percent));
            }
            if (res == 0)
            {
                _logger.Debug("[FwUpdate] Waiting for sensor to apply firmware");
                // Ten waits of 2000 ms block the calling thread for about 20 seconds while
                // reporting 90 through 99.
                for (int i = 0; i < 10; i++)
                {
                    progressCallback?.Invoke(90 + i);
                    Thread.Sleep(2000);
                }
            }
            return res;
        }

        /// <summary>
        /// Special function 0 is written without verification through the same register and layout
        /// as any other selection in TransmitData.
        /// </summary>
        private async Task<int> ValidateOperatorLevel()
        {
            return await TransmitData(0U, false);
        }

        /// <summary>
        /// The code is looked up in the firmware type table, not in the operator password table. A
        /// name that is not a key falls back to the "FI 201 410" value, 3; for example, "OP1" gives
        /// code 3.
        /// </summary>
        private async Task<int> SetOperatorLevel(string operatorLevel, uint operatorPassword)
        {
            int res = 0;
            _logger.Debug("[OperatorCode] Set to " + operatorLevel);
            uint code;
            if (!_fwTypeToSpecialFunction.TryGetValue(operatorLevel, out code))
                code = _fwTypeToSpecialFunction["FI 201 410"];
            // Code and password are each 4 bytes with their byte pairs swapped. They are written
            // as 8 bytes to register 4288, code first, and any nonzero write result becomes 64.
            byte[] codeBytes = code.UIntToByteArray().ExchangeByteArrayPairwise(0, 4);
            byte[] passwordBytes = operatorPassword.UIntToByteArray().ExchangeByteArrayPairwise(0, 4);
            byte[] data = new byte[codeBytes.Length + passwordBytes.Length];
            Buffer.BlockCopy(codeBytes, 0, data, 0, codeBytes.Length);
            Buffer.BlockCopy(passwordBytes, 0, data, codeBytes.Length, passwordBytes.Length);
            int result = await _sensor.WriteRegister(QuasavelSensorsModbusSetOperatorCode, data, false);
            if (result != 0)
                res = 64;
            _logger.Debug("[FwUpdate] SetOperatorStatus result: " + res);
            return res;
        }

        /// <summary>
        /// Reads 4 registers at 8480, the register TransmitData writes. On a read error it returns
        /// that code paired with 0.
        /// </summary>
        private async Task<Tuple<int, uint>> ReadSpecialFunctionTypeRegister()
        {
            Tuple<int, byte[]> spfSupport = await _sensor.ReadRegister(8480U, 4U);
            if (spfSupport.Item1 != 0)
                return new Tuple<int, uint>(spfSupport.Item1, 0U);
            // The special function number is decoded from the read bytes after their pairwise byte
            // exchange. In the single-entry layout it becomes the only _data key.
            uint specialFunction = spfSupport.Item2.ExchangeByteArrayPairwise(4, 4).ByteArrayToUInt(4);
            return new Tuple<int, uint>(spfSupport.Item1, specialFunction);
        }

        /// <summary>
        /// Writes 8 bytes to register 8480: a fixed 4-byte constant followed by the special
        /// function number, each with byte pairs swapped as in SetOperatorLevel. verify is handed
        /// to WriteRegister, and its result is returned as is.
        /// </summary>
        private async Task<int> TransmitData(uint specialFunction, bool verify)
        {
            _logger.Debug("[FwUpdate] Start transmitting register: " + specialFunction.ToString());
            byte[] keyBytes = 5864669U.UIntToByteArray().ExchangeByteArrayPairwise(0, 4);
            byte[] functionBytes = specialFunction.UIntToByteArray().ExchangeByteArrayPairwise(0, 4);
            byte[] data = new byte[keyBytes.Length + functionBytes.Length];
            Buffer.BlockCopy(keyBytes, 0, data, 0, keyBytes.Length);
            Buffer.BlockCopy(functionBytes, 0, data, keyBytes.Length, functionBytes.Length);
            int result = await _sensor.WriteRegister(8480U, data, verify);
            // The written bytes are logged whatever the write returned.
            ByteListLogger.LogByteList(_logger, "[FwUpdate] Transmitted data for register: " + specialFunction, data.ToList<byte>());
            _logger.Debug("[FwUpdate] TransmitSPF result: " + result.ToString());
            return result;
        }

        /// <summary>
        /// Sends packageData as consecutive 72-byte packages through one FwPackagesManager and
        /// stops at the first failing package. If all succeed and verifyAfterSend is set, it then
        /// sends a validation package covering the whole array.
        /// </summary>
        private async Task<int> TransmitPackages(byte[] packageData, bool verifyAfterSend, Action<int> progressCallback)
        {
            int res = 0;
            int length = packageData.Length;
            // A length that is not a multiple of 72 returns 71 before anything is sent; for
            // example, 720 bytes gives 10 packages, while 730 gives 71. An empty array sends no
            // packages.
            int packageCount = length / 72;
            if (length % 72 != 0)
                return 71;
            if (_logger.IsFwUpdateEnhancedLoggingEnabled())
                _logger.Debug("[FwUpdate] Number of packages" + packageCount.ToString());
            FwPackagesManager fwPackagesManager = new FwPackagesManager(_loggingFactory, _sensor);
            int packageNumber = 0;
            for (int packageIndex = 0; packageIndex < packageCount; packageIndex++)
            {
                // The package number is the index modulo 256, so numbering wraps; for example,
                // index 300 is sent as package 44.
                packageNumber = packageIndex - 256 * (packageIndex / 256);
                byte[] package = new byte[72];
                Buffer.BlockCopy(packageData, packageIndex * 72, package, 0, 72);
                if (_logger.IsFwUpdateEnhancedLoggingEnabled())
                {
                    _logger.Debug("[FwUpdate] Sending package: " + packageIndex.ToString());
                    ByteListLogger.LogByteList(_logger, "[FwUpdate] ManagedArray", package.ToList<byte>());
                    _logger.Debug("[FwUpdate] Trying to run atomic operation with nPackageNumber: " + packageNumber.ToString());
                }
                // Reports 90*index/count in integer division before each package, for example 36
                // for index 2 of 5. It never reaches 90 inside this loop.
                progressCallback?.Invoke(90 * packageIndex / packageCount);
                res = await fwPackagesManager.TrySendPackage(package, packageNumber, 8);
                // A package that still fails after its tries stops the transfer with its result.
                if (res != 0)
                {
                    _logger.Error(LoggerStrings.ErrorFwUpdateCrcAtomicTimeout);
                    break;
                }
            }
            // The validation number follows the last package number, wrapping from 255 to 1 rather
            // than 0. After 10 packages the last number is 9, so validation uses 10; an empty
            // array gives 1.
            if (res == 0 && verifyAfterSend)
            {
                _logger.Debug(LoggerStrings.StepFwUpdateSovProgressCallback);
                if (packageNumber < 255)
                    packageNumber++;
                else
                    packageNumber = 1;
                res = await fwPackagesManager.SendValidationPackage(packageData, packageNumber);
            }
            return res;
        }
    }
}
