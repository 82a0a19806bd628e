/*
 * Newtonsoft.Json converter that only writes decimal, float and double values. Whole numbers are
 * emitted without a fractional part, and other values go through JsonConvert.ToString. Because
 * CanRead is false, the serializer reads these types itself, so ReadJson is not reached on the
 * normal path.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.Threading;

namespace ArcAir.Models.MultiVariateDataAnalysis
{
    /// <summary>
    /// Custom double json converter
    /// </summary>
    public class DecimalJsonConverter : JsonConverter
    {
        public DecimalJsonConverter() { }

        /// <summary>
        /// Built on first use; PublicationOnly lets racing threads each run the factory, but only
        /// the first stored instance is kept.
        /// </summary>
        private static readonly Lazy<ILogger> _logger = new Lazy<ILogger>(Log.ForContext<DecimalJsonConverter>, LazyThreadSafetyMode.PublicationOnly);

        public override bool CanRead
        {
            get { return false; }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // Throws on every call; the catch logs the arguments at Warning level when that
                // level is enabled, then rethrows the same exception.
                throw new NotImplementedException($"Unnecessary because CanRead is false. The type will skip the converter.");
            }
            catch (Exception ex)
            {
                var message = string.Format("Error in ReadJson method. reader is {0}, objectType is {1}, existingValue is {2}. serializer is {3}.", reader, objectType, existingValue, serializer);
                if (_logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    _logger.Value.Warning(ex, message);
                }
                throw;
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(decimal) || objectType == typeof(float) || objectType == typeof(double));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Whole values pass through Convert.ToInt64, so 3.0d is written as 3 while 2.5d keeps
            // its fraction.
            writer.WriteRawValue(IsInteger(value) == true ? JsonConvert.ToString(Convert.ToInt64(value)) : JsonConvert.ToString(value));
        }

        private static bool IsInteger(object value)
        {
            if (value is decimal)
            {
                // Bits 16 to 23 of the fourth element hold the decimal scale, so 5m counts as
                // whole but 5.0m, with scale 1, does not.
                return (decimal.GetBits((decimal)value)[3] >> 16 & 0x000000FF) == 0;
            }
            else
            {
                // NaN and infinities give NaN from % 1, so they count as non-integer.
                return ((value is float || value is double) && Math.Abs(Convert.ToDouble(value) % 1) <= Double.Epsilon);
            }
        }
    }
}
