/*
 * Rewrites the UniqueSensorId of each Sensor row that has a Guid into a three-part
 * "base-channel-sensor" form during the conversion to version 62. All matching rows are read and
 * converted first, and the reader is closed before any UPDATE runs. Each new value is then written
 * back by Guid inside the transaction passed in. ConvertUniqueSensorIdToNewFormat returns null for
 * ids it cannot parse, and that null is written to the row. Exceptions reaching
 * ExecuteExtendedConverters are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ArcAir.DatabaseLayer;
using ArcAir.Models;

namespace ArcAir.DatabaseConversion.Converters
{
    public class ToVersion62 : SqlFileConverter
    {
        public ToVersion62() : base(62) { }

        protected override void ExecuteExtendedConverters(DatabaseConverterContext converterContext, SQLiteTransaction transaction)
        {
            try
            {
                var connection = converterContext.SqLiteConnection;

                var sensors = new List<Sensor>();

                using (var selectCommand = connection.CreateCommand())
                {
                    // Rows with a null Guid are left out entirely, so their UniqueSensorId is
                    // never changed.
                    selectCommand.CommandText = "SELECT Guid, UniqueSensorId FROM Sensor WHERE Guid IS NOT NULL";
                    using (var reader = selectCommand.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var sensor = new Sensor
                                {
                                    Guid = reader.GetStringOrNull("Guid"),
                                    UniqueSensorId = ConvertUniqueSensorIdToNewFormat(reader.GetStringOrNull("UniqueSensorId"))
                                };

                                sensors.Add(sensor);
                            }
                        }
                    }
                }

                // Each sensor gets its own command. If one update throws, the updates already
                // executed stay in the transaction and the remaining sensors are skipped.
                foreach (var sensor in sensors)
                {
                    using (var updateCommand = connection.CreateCommand())
                    {
                        updateCommand.CommandText = $"UPDATE Sensor SET UniqueSensorId = @UniqueSensorId WHERE Guid = @Guid;";
                        updateCommand.Parameters.Add(new SQLiteParameter("@UniqueSensorId", sensor.UniqueSensorId));
                        updateCommand.Parameters.Add(new SQLiteParameter("@Guid", sensor.Guid));
                        updateCommand.Transaction = transaction;
                        updateCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warning("execute extended converter for version {TargetVersion}", TargetVersion);
                Logger.Error(ex, ex.Message);
            }
        }

        private string ConvertUniqueSensorIdToNewFormat(string uniqueSensorId)
        {
            // An empty string also returns null, so after the update the column holds NULL rather
            // than an empty string.
            if (string.IsNullOrEmpty(uniqueSensorId))
            {
                Logger.Information($"unique sensor id is null or empty");

                return null;
            }

            // -1 marks a part that was never parsed. Because the input is split on '-', a parsed
            // part cannot be negative, so -1 never collides with a real value.
            var ctrlIdBase = -1L;
            var ctrlIdChannel = -1L;
            var sensIdBase = -1L;
            string result = null;

            try
            {
                // An empty part, as in "12--3", makes long.Parse throw FormatException, which is
                // caught below. Only FormatException is caught here: an OverflowException from a
                // part too large for a long reaches the caller's catch, which ends the conversion
                // before any update runs.
                var values = uniqueSensorId.Split('-');
                ctrlIdBase = long.Parse(values[0]);
                // Two parts are read as base and sensor with channel 0, e.g. "12-34" becomes
                // "12-0-34".
                if (values.Length == 2)
                {
                    ctrlIdChannel = 0;
                    sensIdBase = long.Parse(values[1]);
                }
                else if (values.Length == 3)
                {
                    // Three parts keep their order. Reparsing drops leading zeros, e.g. "012-5-07"
                    // becomes "12-5-7".
                    ctrlIdChannel = long.Parse(values[1]);
                    sensIdBase = long.Parse(values[2]);
                }
                else if (values.Length == 4)
                {
                    // Of the two channel parts, a value >= 100 wins when the other is below 100;
                    // otherwise the non-zero one wins. So "5-3-150-9" gives "5-150-9" and
                    // "5-0-7-9" gives "5-7-9". When both are non-zero and on the same side of 100,
                    // as in "5-3-4-9", no branch matches and the channel stays -1.
                    var ctrlIdCh1 = long.Parse(values[1]);
                    var ctrlIdCh2 = long.Parse(values[2]);
                    if (ctrlIdCh1 < 100 && ctrlIdCh2 >= 100)
                    {
                        ctrlIdChannel = ctrlIdCh2;
                    }
                    else if (ctrlIdCh1 >= 100 && ctrlIdCh2 < 100)
                    {
                        ctrlIdChannel = ctrlIdCh1;
                    }
                    else if (ctrlIdCh1 == 0 && ctrlIdCh2 != 0)
                    {
                        ctrlIdChannel = ctrlIdCh2;
                    }
                    else if (ctrlIdCh1 != 0 && ctrlIdCh2 == 0)
                    {
                        ctrlIdChannel = ctrlIdCh1;
                    }
                    else if (ctrlIdCh1 == 0 && ctrlIdCh2 == 0)
                    {
                        ctrlIdChannel = 0;
                    }
                    sensIdBase = long.Parse(values[3]);
                }
                else
                {
                    // Any other count, such as one part or five parts, leaves channel and sensor
                    // at -1, so the result is null.
                    Logger.Warning("unknown  unique sensor id is invalid: " + uniqueSensorId);
                }
            }
            catch (FormatException ex)
            {
                // Parts parsed before the failure keep their values. For example, "12-x" sets base
                // 12 and channel 0 but leaves sensor at -1, so the result is still null.
                Logger.Warning(ex.Message);
                Logger.Information("original: " + uniqueSensorId);
            }

            // A result is built only when all three parts were set.
            if (ctrlIdBase != -1 && ctrlIdChannel != -1 && sensIdBase != -1)
            {
                result = ctrlIdBase + "-" + ctrlIdChannel + "-" + sensIdBase;
            }
            else
            {
                Logger.Warning($"failed to parse unique sensor id: {ctrlIdBase}-{ctrlIdChannel}-{sensIdBase}");

                if (uniqueSensorId != null)
                {
                   Logger.Information("original: " + uniqueSensorId);
                }
            }

            return result;
        }
    }
}
