/*
 * Re-encrypts the five sensor password columns of the Configuration row with Id 1 as part of the
 * conversion to version 52. The row is read into a Configuration object. Each value is passed
 * through EncryptStringAes, which DES-decrypts it and then AES-encrypts the result. All five
 * values are written back in one UPDATE enlisted in the transaction passed in. Any exception from
 * the read, the re-encryption or the update is caught and logged, not rethrown.
 */
using System;
using System.Data.SQLite;
using ArcAir.DatabaseLayer;
using ArcAir.Models;
using Arc.Common.Util;

namespace ArcAir.DatabaseConversion.Converters
{
    public class ToVersion52 : SqlFileConverter
    {
        public ToVersion52() : base(52) { }

        protected override void ExecuteExtendedConverters(DatabaseConverterContext converterContext, SQLiteTransaction transaction)
        {
            try
            {
                var connection = converterContext.SqLiteConnection;

                var configuration = new Configuration();

                using (var selectCommand = connection.CreateCommand())
                {
                    selectCommand.CommandText = "SELECT SensorPassword, PreviousSensorPassword1, PreviousSensorPassword2, DefaultSensorPassword, ServiceSensorPassword FROM Configuration WHERE Id=1 LIMIT 1";

                    using (var reader = selectCommand.ExecuteReader())
                    {
                        // LIMIT 1 means the loop runs at most once. If no row has Id 1, the
                        // properties keep whatever Configuration's constructor gives them, and the
                        // UPDATE below matches no rows.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                configuration.SensorPassword = reader.GetStringOrNull("SensorPassword");
                                configuration.PreviousSensorPassword1 = reader.GetStringOrNull("PreviousSensorPassword1");
                                configuration.PreviousSensorPassword2 = reader.GetStringOrNull("PreviousSensorPassword2");
                                configuration.DefaultSensorPassword = reader.GetStringOrNull("DefaultSensorPassword");
                                configuration.ServiceSensorPassword = reader.GetStringOrNull("ServiceSensorPassword");
                            }
                        }
                    }
                }

                // All five values are re-encrypted in memory before any write, so a failure in any
                // one of them reaches the catch before the row is touched.
                configuration.SensorPassword = EncryptStringAes(configuration.SensorPassword);
                configuration.PreviousSensorPassword1 = EncryptStringAes(configuration.PreviousSensorPassword1);
                configuration.PreviousSensorPassword2 = EncryptStringAes(configuration.PreviousSensorPassword2);
                configuration.DefaultSensorPassword = EncryptStringAes(configuration.DefaultSensorPassword);
                configuration.ServiceSensorPassword = EncryptStringAes(configuration.ServiceSensorPassword);

                using (var updateCommand = connection.CreateCommand())
                {
                    updateCommand.CommandText = $"UPDATE Configuration SET SensorPassword = @SensorPassword, PreviousSensorPassword1 = @PreviousSensorPassword1, PreviousSensorPassword2 = @PreviousSensorPassword2, DefaultSensorPassword = @DefaultSensorPassword, ServiceSensorPassword = @ServiceSensorPassword WHERE Id = 1;";
                    updateCommand.Parameters.Add(new SQLiteParameter("@SensorPassword", configuration.SensorPassword));
                    updateCommand.Parameters.Add(new SQLiteParameter("@PreviousSensorPassword1", configuration.PreviousSensorPassword1));
                    updateCommand.Parameters.Add(new SQLiteParameter("@PreviousSensorPassword2", configuration.PreviousSensorPassword2));
                    updateCommand.Parameters.Add(new SQLiteParameter("@DefaultSensorPassword", configuration.DefaultSensorPassword));
                    updateCommand.Parameters.Add(new SQLiteParameter("@ServiceSensorPassword", configuration.ServiceSensorPassword));

                    // Enlisting the update in the caller's transaction ties the new values to that
                    // transaction's commit or rollback.
                    updateCommand.Transaction = transaction;
                    updateCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the method returns normally. Because
                // the UPDATE is the last step, the stored passwords keep their previous values.
                Logger.Warning("execute extended converter for version {TargetVersion}", TargetVersion);
                Logger.Error(ex, ex.Message);
            }
        }

        private string EncryptStringAes(string str)
        {
            // The order is fixed: the stored value is DES-decrypted first and the plain text is
            // then AES-encrypted, so the column is expected to hold a DES-encrypted string.
            return EncryptAndDecrypt.EncryptAes(EncryptAndDecrypt.DecryptDes(str));
        }
    }
}
