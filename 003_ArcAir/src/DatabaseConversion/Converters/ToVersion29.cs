/*
 * Copies experiment comments into the experiment events table as individual event rows, inside one
 * transaction. CopyExperimentCommentsEvents reads every key and comment pair, treats each comment
 * as a JSON list of ExperimentEvent, and inserts one row per event under the comment's key. A
 * failure anywhere leaves no rows inserted.
 */
using System.Data.SQLite;
using System;
using ArcAir.Common;
using ArcAir.Logging;
using ArcAir.Models;
using System.Collections.Generic;
using Arc.Common.Interfaces;
using Newtonsoft.Json;

namespace ArcAir.DatabaseConversion.Converters
{
    public class ToVersion29 : IConverter
    {
        private readonly ILoggingAdapter _logger;
        private SQLiteConnection _connection;

        public ToVersion29()
        {
            _logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        public void Converter(DatabaseConverterContext converterContext)
        {
            _connection = converterContext.SqLiteConnection;

            using (var transaction = _connection.BeginTransaction())
            {
                try
                {
                    // As in the version 2 converter, a failure is logged, rolled back and
                    // rethrown.
                    CopyExperimentCommentsEvents(_connection);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    _logger.Warning(AcConstants.RollingBack);
                    _logger.Error(ex, ex.Message);
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reading finishes into a dictionary before any insert, so the reader is closed before the
        /// same command object gets new text. A key seen twice makes Dictionary.Add throw, which
        /// aborts and rolls back the whole conversion.
        /// </summary>
        private void CopyExperimentCommentsEvents(SQLiteConnection sqLiteConnection)
        {
            using (SQLiteCommand command = sqLiteConnection.CreateCommand())
            {
                command.CommandText = $"{AcConstants.Select} {AcConstants.Key}, {AcConstants.CommentColumnHeader} {AcConstants.From}{AcConstants.Spacing}{AcConstants.ExperimentCommentsTableName}";
                Dictionary<string, string> experimentEventsResults = new Dictionary<string, string>();
                using (SQLiteDataReader reader = command.ExecuteReader())
                { 
                    while (reader.Read())
                    {
                        // The ordinals are looked up again for every row, although they do not
                        // change between rows.
                        int keyOrdinal = reader.GetOrdinal(AcConstants.Key);
                        int commentOrdinal = reader.GetOrdinal(AcConstants.CommentColumnHeader);
                        experimentEventsResults.Add(reader.GetString(keyOrdinal), reader.GetString(commentOrdinal));
                    }
                }

                foreach (var results in experimentEventsResults)
                {
                    var experimentEvents = JsonConvert.DeserializeObject<List<ExperimentEvent>>(results.Value);
                    var experimentEventKey = results.Key;
                    // The insert text is the same for every event of a comment; only the bound
                    // parameters change.
                    command.CommandText = $" {AcConstants.Insert}{AcConstants.Spacing}{AcConstants.Into}{AcConstants.Spacing}{AcConstants.ExperimentEventsTableName} " +
                                          $"({AcConstants.Key},{AcConstants.EventDatetimeColumnHeader},{AcConstants.EventNameColumnHeader})" +
                                          $"{AcConstants.Spacing}{AcConstants.Values}{AcConstants.Spacing}" +
                                          $"(@{AcConstants.Key},@{AcConstants.EventDatetimeColumnHeader},@{AcConstants.EventNameColumnHeader}){AcConstants.Semicolon}";

                    // A comment holding a list of three events produces three inserts that share
                    // the same key.
                    foreach (var experimentEvent in experimentEvents)
                    {
                        // Clearing is needed because the command is reused; without it, each event
                        // would add another set of parameters with the same names.
                        command.Parameters.Clear();
                        command.Parameters.Add(new SQLiteParameter(AcConstants.Key, experimentEventKey));
                        // The event time is stored as the string returned by ToCultureString.
                        command.Parameters.Add(new SQLiteParameter(AcConstants.EventDatetimeColumnHeader, experimentEvent.EventDatetime.ToCultureString()));
                        command.Parameters.Add(new SQLiteParameter(AcConstants.EventNameColumnHeader, experimentEvent.EventName));
                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
