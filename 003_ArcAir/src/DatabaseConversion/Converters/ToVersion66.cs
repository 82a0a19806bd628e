/*
 * Recomputes the CheckSum column of every EventLog row for the conversion to version 66. All rows
 * are first loaded into EventLog objects, with the ModifiedData and MachineId columns mapped onto
 * ChangedData and Source. ChecksumCalculator.CalculateAuditTrailChecksum is then applied to each
 * object, and the result is written back by Id inside the given transaction. No exception is
 * caught here, so a failing read, Guid parse or update propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using ArcAir.Common;
using ArcAir.DatabaseLayer;
using ArcAir.Models.AuditTrail;

namespace ArcAir.DatabaseConversion.Converters
{
    public class ToVersion66 : SqlFileConverter
    {
        public ToVersion66() : base(66) { }

        protected override void ExecuteExtendedConverters(DatabaseConverterContext converterContext, SQLiteTransaction transaction)
        {
            UpdateAuditTrailCheckSum(converterContext.SqLiteConnection, transaction);
        }

        private void UpdateAuditTrailCheckSum(SQLiteConnection connection, SQLiteTransaction transaction)
        {
            var eventLogsList = new List<EventLog>();

            // First read all of the event logs
            using (var readCommand = connection.CreateCommand())
            {
                readCommand.CommandText = @"SELECT * FROM EventLog;";
                using (var reader = readCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var eventLog = new EventLog
                        {
                            Id = new Guid(reader.GetValue<string>("Id")),
                            Timestamp = reader.GetValue<DateTime>("Timestamp"),
                            EventName = reader.GetValue<string>("EventName"),
                            UserId = reader.GetValue<string>("UserId"),
                            ChangedData = reader.GetValue<string>("ModifiedData"),
                            Source = reader.GetValue<string>("MachineId"),
                            DetailInfo = reader.GetValue<string>("DetailInfo"),
                            Comment = reader.GetValue<string>("Comment"),
                            Information = reader.GetValue<string>("Information"),
                        };

                        eventLogsList.Add(eventLog);
                    }
                }
            }

            // Calculate the new checksum
            string calculatedChecksum;
            foreach (var oldEventLog in eventLogsList)
            {
                // The old CheckSum column is not loaded into the object, so only the fields mapped
                // above can feed into the new value.
                calculatedChecksum = ChecksumCalculator.CalculateAuditTrailChecksum(oldEventLog);
                // Update DB
                using (var updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = @"UPDATE EventLog SET CheckSum=@CheckSum WHERE Id=@Id;";
                    updateCommand.Parameters.Clear();
                    updateCommand.Parameters.Add(new SQLiteParameter("@CheckSum", calculatedChecksum));
                    // The Id is written back as Guid.ToString(), the lowercase hyphenated form,
                    // and compared against the stored Id text.
                    updateCommand.Parameters.Add(new SQLiteParameter("@Id", oldEventLog.Id.ToString()));
                    updateCommand.Transaction = transaction;
                    updateCommand.ExecuteNonQuery();
                }
            }
        }
    }
}
