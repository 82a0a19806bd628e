/*
 * Sends firmware data in 72-byte packages over the sensor interface, splitting each into four
 * 20-byte parts, and turns the reply to the last part into a result code. TrySendPackage repeats
 * SendPackage while it returns 69, 70 or 115, up to maxTries attempts, and maps any other nonzero
 * code to 67. SendValidationPackage builds a 72-byte package of filler plus a CRC over the given
 * data and sends it through the same retry path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Arc.Common.Interfaces;
using Arc.Communication.Common;
using Arc.Communication.Uwp.Ble;

namespace Arc.Communication.Uwp.Fw
{
    public class FwPackagesManager
    {
        /// <summary>
        /// Byte 0 of part i is element i, so the four parts of a package start with 0x40 to 0x43.
        /// </summary>
        private readonly List<byte> PackagePayloadCrcPad = new List<byte>() { 0x40, 0x41, 0x42, 0x43 };
        
        private readonly ILoggingAdapter _logger;
        private readonly ISensor _sensorHandler;

        public FwPackagesManager(ILoggingFactory loggingFactory, ISensor sensor)
        {
            _sensorHandler = sensor;
            _logger = loggingFactory.GetLoggingAdapter(GetType());
        }

        /// <summary>
        /// 0 ends at once with success. 69, 70 and 115 retry, and any other code becomes 67 and
        /// ends the loop. Example with maxTries 8: attempts 1 to 8 run, i reaches 9 after the
        /// eighth retryable failure, and that last code is returned.
        /// </summary>
        public async Task<int> TrySendPackage(byte[] dataToSend, int packageNumber, int maxTries = 8)
        {
            int result;
            int i = 1;
            bool internalLoop;
            do
            {
                int sendFwResult = await SendPackage(dataToSend, packageNumber);
                switch (sendFwResult)
                {
                    case 0:
                    {
                        _logger.Debug("Package " + packageNumber + " DATA sent successfully at attempt " + i);
                        internalLoop = false;
                        break;
                    }
                    case 69:
                    case 70:
                    case 115:
                    {
                        _logger.Warning("Package " + packageNumber + " DATA not sent successfully - Error " +
                                        sendFwResult + " at attempt " + i);
                        internalLoop = true;
                        ++i;
                        break;
                    }
                    default:
                    {
                        sendFwResult = 67;
                        i = maxTries + 1;
                        _logger.Error("Package " + packageNumber + " DATA - Critical Error " + sendFwResult +
                                      " at attempt " + i);
                        internalLoop = false;
                        break;
                    }
                }

                result = sendFwResult;
            } while (internalLoop && i <= maxTries);

            return result;
        }

        /// <summary>
        /// Requires at least 72 bytes of data, since part i carries bytes i*18 to i*18+17 after its
        /// two header bytes. The third SendData argument is true for parts 0–2 and false for the
        /// last. A nonzero result from any part stops the loop and is returned as it is.
        /// </summary>
        private async Task<int> SendPackage(byte[] data, int packageNumber)
        {
            int i = 0;
            int result = 0;
            Tuple<int, byte[]> sendFwResult = null;
            
            for (; i < 4; ++i)
            {
                var packageData = new byte[20];
                packageData[0] = PackagePayloadCrcPad[i];
                // The cast keeps only the low eight bits, so package 256 is sent as 0; the reply
                // check compares against the same cast value.
                packageData[1] = (byte) packageNumber;
                Buffer.BlockCopy(data, i * 18, packageData, 2, 18);
                sendFwResult = await _sensorHandler.SendData(packageData, 115, i < 3);
                result = sendFwResult.Item1;

                if (_logger.IsFwUpdateEnhancedLoggingEnabled())
                {
                    _logger.Debug("Sent package part " + i);
                    ByteListLogger.LogByteList(_logger, "Package part data: ", packageData.ToList());
                }

                if (result != 0)
                {
                    _logger.Error("Package DATA Error " + result);
                    break;
                }
            }

            // Only the reply to the last part is read, and a missing or short reply gives 70.
            if (result == 0)
            {
                byte[] response = sendFwResult?.Item2;
                if (response != null
                    && response.Length > 2)
                {
                    if (_logger.IsFwUpdateEnhancedLoggingEnabled())
                    {
                        _logger.Debug("Response for package " + packageNumber);
                        ByteListLogger.LogByteList(_logger, "Response data: ", sendFwResult.Item2.ToList());
                    }

                    // A reply for another package number gives 70, which TrySendPackage retries.
                    if (response[1] == (byte) packageNumber)
                    {
                        // Status byte 2 decides the result: 6 gives success, 24 gives 67 and ends
                        // the retries, and 21 or any other value gives 69, which is retried.
                        switch (response[2])
                        {
                            case 6:
                                result = 0;
                                break;
                            case 21:
                                result = 69;
                                break;
                            case 24:
                                result = 67;
                                break;
                            default:
                                result = 69;
                                break;
                        }
                    }
                    else
                    {
                        result = 70;
                    }
                }
                else
                {
                    result = 70;
                }
            }
            
            return result;
        }

        /// <summary>
        /// 34 pairs of 0xC0, 0xDE make 68 bytes, and the four CRC bytes bring the total to exactly
        /// 72, the size SendPackage splits into four 18-byte parts.
        /// </summary>
        public async Task<int> SendValidationPackage(byte[] data, int packageNumber)
        {
            var list = new List<byte>();
            
            for (var i = 0; i < 34; ++i)
            {
                list.Add(0xC0);
                list.Add(0XDE);
            }

            // The CRC covers all of data and is appended most significant byte first, so
            // 0x1A2B3C4D becomes 1A, 2B, 3C, 4D.
            uint fwDataPackageCrc32 = new CrcCalculation().Crc32Ethernet(data, data.Length);
            
            list.Add((byte) (fwDataPackageCrc32 >> 24));
            list.Add((byte) (fwDataPackageCrc32 >> 16));
            list.Add((byte) (fwDataPackageCrc32 >> 8));
            list.Add((byte) fwDataPackageCrc32);

            return await TrySendPackage(list.ToArray(), packageNumber);
        }
    }
}
