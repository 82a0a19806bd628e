/*
 * Describes the serial-port settings used when scanning for sensors: a fixed baud rate, parity and
 * stop-bit combination, or an automatic flag. Json.NET stores them under underscore-prefixed
 * names. IsValid decides which parity and stop-bit pairings are usable. GetAllValidScanModes
 * builds every combination of the enumerated values and keeps the ones that pass. Equals and
 * GetHashCode cover all four properties, so modes compare by value and can serve as dictionary
 * keys.
 */
using System;
using System.Collections.Generic;
using static ArcComLibDotNet.ComPortSettings;
using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    public partial class SensorScanMode
    {
        private bool automatic;
        [JsonProperty("_automatic")]
        public bool Automatic
        {
            get { return automatic; }
            set { automatic = value; }
        }

        private EBaudRate baudRate;
        [JsonProperty("_baudRate")]
        public EBaudRate BaudRate
        {
            get { return baudRate; }
            set { baudRate = value; }
        }

        private EParity parity;
        [JsonProperty("_parity")]
        public EParity Parity
        {
            get { return parity; }
            set { parity = value; }
        }

        private EStopBit stopBits;
        [JsonProperty("_stopBits")]
        public EStopBit StopBits
        {
            get { return stopBits; }
            set { stopBits = value; }
        }

        public static SensorScanMode GetDefaultManualScanMode()
        {
            // Uses 19200 baud, no parity and two stop bits, a pairing that passes IsValid.
            return new SensorScanMode
                       {
                           Automatic = false,
                           BaudRate = EBaudRate.BR19200,
                           Parity = EParity.None,
                           StopBits = EStopBit.Two
                       };
        }

        public static SensorScanMode GetAutomaticScanMode()
        {
            // The automatic mode keeps the default manual port settings, so its BaudRate, Parity
            // and StopBits are still defined.
            var mode = GetDefaultManualScanMode();
            mode.Automatic = true;
            return mode;
        }

        public bool IsValid()
        {
            // Automatic modes skip the parity check, so any stored combination counts as valid.
            if (Automatic)
            {
                return true;
            }

            // No parity allows one or two stop bits, odd or even parity allows only one, and any
            // other parity value is rejected.
            switch (Parity)
            {
                case EParity.None:
                    return StopBits == EStopBit.One || StopBits == EStopBit.Two;
                case EParity.Odd:
                case EParity.Even:
                    return StopBits == EStopBit.One;
                default:
                    return false;
            }
        }

        public SensorScanMode Clone()
        {
            // Copies all four value-type properties, so later changes to the clone never reach the
            // original.
            return new SensorScanMode
                       {
                           Automatic = Automatic,
                           BaudRate = BaudRate,
                           Parity = Parity,
                           StopBits = StopBits
                       };
        }

        public override int GetHashCode()
        {
            // Seeds with 391 (17 * 23), then multiplies by 23 and adds the next field's hash at
            // each step, wrapping on overflow.
            return (((391 + Automatic.GetHashCode()) * 23 + BaudRate.GetHashCode()) * 23 + Parity.GetHashCode()) * 23 + StopBits.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var mode = (SensorScanMode)obj;
            return Automatic == mode.Automatic && BaudRate == mode.BaudRate && Parity == mode.Parity && StopBits == mode.StopBits;
        }

        /// <summary>
        /// When automatic is true, IsValid accepts every mode, so the result is the full cross
        /// product. Otherwise each baud rate contributes only the pairings IsValid accepts. For
        /// example, with stop bits One and Two it yields None/One, None/Two, Odd/One and Even/One.
        /// </summary>
        public static List<SensorScanMode> GetAllValidScanModes(bool automatic)
        {
            var result = new List<SensorScanMode>();
            foreach (var baudRate in GetAllBaudRates())
            {
                foreach (var parity in GetAllParities())
                {
                    foreach (var stopBit in GetAllStopBits())
                    {
                        var mode = new SensorScanMode
                                       {
                                           Automatic = automatic,
                                           BaudRate = baudRate,
                                           Parity = parity,
                                           StopBits = stopBit
                                       };
                        if (mode.IsValid())
                        {
                            result.Add(mode);
                        }
                    }
                }
            }
            return result;
        }

        private static IEnumerable<T> GetAllValues<T>()
        {
            // Enum.GetValues returns a typed array for an enum type, so the cast to T[] succeeds.
            // A non-enum T throws ArgumentException.
            return (T[])Enum.GetValues(typeof(T));
        }
    }
}
