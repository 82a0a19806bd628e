/*
 * Replaces each user's decryptable stored password with a salted hash inside the transaction it is
 * given. ExecuteExtendedConverters first reads every users row into a User, then for each user it
 * decrypts the password with DecryptDes, draws a new random salt, hashes the plain password with
 * that salt and writes the hash and salt back by Id. Any exception is logged and rethrown;
 * rollback is left to whoever holds the transaction.
 */
using ArcAir.DatabaseLayer;
using ArcAir.Models;
using Arc.Common.Util;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace ArcAir.DatabaseConversion.Converters
{
    public class ToVersion48 : SqlFileConverter
    {
        public ToVersion48() : base(48) { }

        protected override void ExecuteExtendedConverters(DatabaseConverterContext converterContext, SQLiteTransaction transaction)
        {
            var connection = converterContext.SqLiteConnection;

            try
            {
                // All users are read before any update, so the reader is closed before update
                // commands run on the same connection.
                var users = new List<User>();

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = $"{AcConstants.Select} * {AcConstants.From} {AcConstants.Users}";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Id and RoleId are parsed with new Guid, which throws on text that is
                            // not a Guid; Salt starts empty because the stored salt is not read
                            // here.
                            var user = new User
                            {
                                Id = new Guid(reader.GetValue<string>(AcConstants.IdColumnHeader)),
                                Name = reader.GetValue<string>(AcConstants.Name),
                                FirstName = reader.GetValue<string>(AcConstants.FirstNameColumnHeader),
                                LastName = reader.GetValue<string>(AcConstants.LastNameColumnHeader),
                                Organization = reader.GetValue<string>(AcConstants.Organization),
                                Password = reader.GetValue<string>(AcConstants.PasswordColumnHeader),
                                Salt = string.Empty,
                                IsActive = reader.GetValue<bool>(AcConstants.IsActive),
                                RoleId = new Guid(reader.GetValue<string>(AcConstants.RoleId)),
                                IsFirstLogin = reader.GetValue<bool>(AcConstants.IsFirstLogin),
                                PasswordExpirationTimestamp = reader.GetValue<string>(AcConstants.PasswordExpirationTimestamp),
                                PasswordExpirationDuration = reader.GetValue<int>(AcConstants.PasswordExpirationDuration),
                                PasswordExpirationUnit = reader.GetValue<string>(AcConstants.PasswordExpirationUnit)
                            };

                            users.Add(user);
                        }
                    }
                }

                foreach (var user in users)
                {
                    var sourcePassword = EncryptAndDecrypt.DecryptDes(user.Password);
                    // A new generator is created for each user, and each salt is drawn on its own.
                    var cryptoRandomDataGenerator = new System.Security.Cryptography.RNGCryptoServiceProvider();

                    // Random data for the salt. This is a cryptographic PRNG.
                    var saltBytes = new byte[32];
                    // GetNonZeroBytes fills all 32 bytes with values from 1 to 255.
                    cryptoRandomDataGenerator.GetNonZeroBytes(saltBytes);

                    // 32 bytes encode to a 44-character Base64 string (11 groups of 4, with one
                    // padding sign), and this same text is both hashed with the password and
                    // stored.
                    var salt = Convert.ToBase64String(saltBytes);

                    // The hash is computed from the decrypted plain text, so the old encrypted
                    // form is not kept.
                    var encryptedPassword = EncryptAndDecrypt.HashPassword(sourcePassword, salt);


                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = $"{AcConstants.Update} {AcConstants.Users} {AcConstants.Set} {AcConstants.Password} = @cjParam, {AcConstants.Salt} = @cjParam1 {AcConstants.Where} {AcConstants.IdColumnHeader} = @cjParam2";
                        command.Parameters.Add(new SQLiteParameter("@cjParam", encryptedPassword));
                        command.Parameters.Add(new SQLiteParameter("@cjParam1", salt));
                        command.Parameters.Add(new SQLiteParameter("@cjParam2", user.Id.ToString()));

                        // Enlisting the update in the passed transaction ties it to the caller's
                        // commit or rollback.
                        command.Transaction = transaction;
                        command.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception ex)
            {
                // The warning names the version through the structured template; the exception is
                // then logged and rethrown so the caller can abort.
                Logger.Warning("ToVersion{Version} failed to transform to new encryption", new object[] { TargetVersion });
                Logger.Error(ex, ex.Message);
                throw;
            }
        }
    }
}
