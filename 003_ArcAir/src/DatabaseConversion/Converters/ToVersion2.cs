/*
 * Upgrades an SQLite database schema by adding columns, running fixed statements and rebuilding
 * the users and password security settings tables, all inside one transaction on the connection
 * taken from the converter context. Converter stores that connection in _connection and then calls
 * twelve steps in a fixed order. The convert* steps read the field, and the create* helpers
 * receive the connection as an argument. Most column additions first call IsTableOrColumnExists
 * and skip a column that is already present, so a rerun adds nothing twice. The setting dataset
 * statements, the users update and the two updates definitions run on every call. Any exception
 * rolls the whole upgrade back.
 */
using System;
using System.Data.SQLite;
using ArcAir.Logging;
using Arc.Common.Interfaces;

namespace ArcAir.DatabaseConversion.Converters
{
    /// <summary>
    /// The connection is assigned at the start of each Converter call, and the private steps read
    /// it, so they only work once that assignment has run.
    /// </summary>
    public class ToVersion2: IConverter
    {
        /// <summary>
        /// Read directly by the convert* steps and the password security and master data steps; the
        /// other helpers are passed this same connection.
        /// </summary>
        private SQLiteConnection _connection;
        private readonly ILoggingAdapter _logger;

        public ToVersion2()
        {
            // GetType returns the runtime type, so the logger is named after the concrete
            // converter class.
            _logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
        }

        /// <summary>
        /// Entry point for this IConverter; it runs the steps below in a fixed order, and several
        /// steps depend on earlier ones having run first.
        /// </summary>
        public void Converter(DatabaseConverterContext converterContext)
        {
            _connection = converterContext.SqLiteConnection;

            // The twelve steps run between BeginTransaction and Commit, so Commit is reached only
            // when every step returns without throwing.
            using (var transaction = _connection.BeginTransaction())
            {
                try
                {
                    // The users conversion goes first and has its own internal order: column
                    // additions, then role ids, then the table rebuild, then the password columns.
                    convertUsersTable();
                    convertExperimentEventsTable();
                    convertPointsTable();
                    convertSensorsTable();
                    convertSettingDatasetsTable();
                    convertStandardCurveModelsTable();
                    convertPasswordSecuritySettingsTable();
                    // Adds the SensorKey column to the sensor updates table when it is missing;
                    // this step does not issue a create statement itself.
                    createSettingDatasetsSensorUpdatesTable(_connection);
                    // This step and the next each run a stored definition script on every call,
                    // with no existence check of their own.
                    createSettingDatasetsStandardFlowUpdatesTable(_connection);
                    createSettingDatasetsUsersUpdatesTable(_connection);
                    // Runs after convertPasswordSecuritySettingsTable, so the policy and interval
                    // columns have already been added when the rebuild check for the unit column
                    // runs.
                    recreatePasswordSecuritySettingsTable();
                    convertMasterDataExperimentDataFolderTable();
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The warning and the exception are logged first, then the transaction is
                    // rolled back, and throw; rethrows the same exception so the caller sees that
                    // the conversion failed.
                    _logger.Warning(AcConstants.RollingBack, Array.Empty<object>());
                    _logger.Error(ex, ex.Message, Array.Empty<object>());
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds only the IsDefault column; the setting dataset statements run from
        /// convertSensorsTable instead.
        /// </summary>
        private void convertSettingDatasetsTable()
        {
            var connection = _connection;

            createIsDefaultColumnSettingDatasets(connection);
        }

        /// <summary>
        /// Along with the sensors column, this step runs executeSettingDatasetsDefinition, which
        /// has no existence check and repeats its statements on every call.
        /// </summary>
        private void convertSensorsTable()
        {
            SQLiteConnection connection = _connection;

            createExperimentDataFolderIdColmnSensors(connection);
            executeSettingDatasetsDefinition(connection);
        }

        /// <summary>
        /// Adds twelve measurement columns to the points table through createPointsColumn, which
        /// skips any column already present.
        /// </summary>
        private void convertPointsTable()
        {
            SQLiteConnection connection = _connection;

            createTemperatureColumnPoints(connection);
            createHumidityColumnPoints(connection);
            createBarometricPressureColumnPoints(connection);
            createAltitudeColumnPoints(connection);
            createAirDensityColumnPoints(connection);
            createStaticPressureColumnPoints(connection);
            createDifferentialPressureColumnPoints(connection);
            createActualFlowColumnPoints(connection);
            createStandardFlowColumnPoints(connection);
            createFlowDeviationColumnPoints(connection);
            createVoltageColumnPoints(connection);
            createFrequencyColumnPoints(connection);
        }

        /// <summary>
        /// Four columns go to the experiment events table, and two, test creator and test
        /// authority, go to the experiment details table.
        /// </summary>
        private void convertExperimentEventsTable()
        {
            SQLiteConnection _sqLiteConnection = _connection;

            createStandardFlowKeyColumnExperimentEvents(_sqLiteConnection);
            createValueColumnExperimentEvents(_sqLiteConnection);
            createUnitColumnExperimentEvents(_sqLiteConnection);
            createTestCreatorColumnExperimentDetails(_sqLiteConnection);
            createTestAuthorityColumnExperimentDetails(_sqLiteConnection);
            createUnitTypeColumnExperimentEvents(_sqLiteConnection);
        }

        /// <summary>
        /// Order matters here: the three column additions and updateRoleId run against the table as
        /// it stands, recreateUsersTable rebuilds it, and the password columns and the unit rebuild
        /// then run on the rebuilt shape.
        /// </summary>
        private void convertUsersTable()
        {
            SQLiteConnection connection = _connection;

            createIsActiveColumn(connection);
            createNameColumn(connection);
            createIsFirstLoginColumn(connection);
            // updateRoleId runs before the rebuild, while the users table still has the shape it
            // had before this upgrade.
            updateRoleId(connection);
            recreateUsersTable(connection);
            updateUsersTable(connection);
            createPasswordExpirationColumns(connection);
            createPasswordExpirationUnitColumn(connection);
        }

        /// <summary>
        /// Adds the slope and intercept columns, both of the Real type, to the standard curve
        /// models table.
        /// </summary>
        private void convertStandardCurveModelsTable()
        {
            SQLiteConnection connection = _connection;

            createSlopeColumnStandardCurveModels(connection);
            createInterceptColumnStandardCurveModels(connection);
        }

        /// <summary>
        /// Adds StandardFlowKey as a String column with no NULL or default clause, so existing
        /// event rows read NULL in it.
        /// </summary>
        private void createStandardFlowKeyColumnExperimentEvents(SQLiteConnection sqLiteConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand(sqLiteConnection))
            {
                string columnName = AcConstants.StandardFlowKey;

                if (!IsTableOrColumnExists(sqLiteConnection, AcConstants.ExperimentEventsTableName, columnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.ExperimentEventsTableName} {AcConstants.Add} {columnName} {AcConstants.String}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        private void createTemperatureColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.Temperature);
        }

        private void createHumidityColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.Humidity);
        }

        private void createBarometricPressureColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.BarometricPressure);
        }

        private void createAltitudeColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.Altitude);
        }

        private void createAirDensityColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.AirDensity);
        }

        private void createStaticPressureColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.StaticPressure);
        }

        private void createDifferentialPressureColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.DifferentialPressure);
        }

        private void createActualFlowColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.ActualFlow);
        }

        private void createStandardFlowColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.StandardFlow);
        }

        private void createFlowDeviationColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.FlowDeviation);
        }

        private void createVoltageColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.Voltage);
        }

        private void createFrequencyColumnPoints(SQLiteConnection connection)
        {
            createPointsColumn(connection, AcConstants.Frequency);
        }

        /// <summary>
        /// Shared by all twelve point helpers: it checks the points table for the column and, only
        /// if the column is absent, issues the Alter/Table/Add statement with the Real type. For
        /// example, for Temperature on a table that already has it, the check returns true and no
        /// SQL runs.
        /// </summary>
        private void createPointsColumn(SQLiteConnection connection, string columnName)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string tableName = AcConstants.PointsTableName;

                if (!IsTableOrColumnExists(connection, tableName, columnName))
                {
                    // For example, for Humidity on a points table without it, the text is built
                    // from Alter, Table, the points table name, Add, Humidity and Real, followed
                    // by the semicolon constant.
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.Real}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        private void createSlopeColumnStandardCurveModels(SQLiteConnection connection)
        {
            createStandardCurveModelsColumn(connection, AcConstants.Slope);
        }

        private void createInterceptColumnStandardCurveModels(SQLiteConnection connection)
        {
            createStandardCurveModelsColumn(connection, AcConstants.Intercept);
        }

        /// <summary>
        /// Follows the same pattern as createPointsColumn, aimed at the standard curve models
        /// table.
        /// </summary>
        private void createStandardCurveModelsColumn(SQLiteConnection connection, string columnName)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string tableName = AcConstants.StandardCurveModelsTableName;

                if (!IsTableOrColumnExists(connection, tableName, columnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.Real}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        private bool IsTableOrColumnExists(SQLiteConnection connection, string type, string value)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = $"{AcConstants.PragmaTableInfo}({type}){AcConstants.Semicolon}";

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // The ordinal comes from the result schema, so it can be looked up before the
                    // first Read and reused for every row.
                    int nameIndex = reader.GetOrdinal(AcConstants.NameColumnHeader);

                    while (reader.Read())
                    {
                        if (reader.GetString(nameIndex).Equals(value))
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Uses an early return instead of a negated check. When the column is added, the
        /// DefaultZero clause gives every existing user the value 0.
        /// </summary>
        private void createIsActiveColumn(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string tableName = AcConstants.UsersTableName;
                string columnName = AcConstants.IsActive;

                if (IsTableOrColumnExists(connection, tableName, columnName))
                {
                    return;
                }

                command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.Integer} {AcConstants.Null} {AcConstants.DefaultZero}{AcConstants.Semicolon}";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds the unit column as a nullable String with no default, so existing events read NULL.
        /// </summary>
        private void createUnitColumnExperimentEvents(SQLiteConnection sqLiteConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand(sqLiteConnection))
            {
                string tableName = AcConstants.ExperimentEventsTableName;
                string columnName = AcConstants.UnitColumnHeader;

                if (IsTableOrColumnExists(sqLiteConnection, tableName, columnName))
                {
                    return;
                }

                command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.String} {AcConstants.Null}{AcConstants.Semicolon}";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The value column is added with the IntegerType11 type and no NULL or default clause, so
        /// existing events read NULL in it.
        /// </summary>
        private void createValueColumnExperimentEvents(SQLiteConnection sqLiteConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand(sqLiteConnection))
            {
                string tableName = AcConstants.ExperimentEventsTableName;
                string columnName = AcConstants.Value;

                if (IsTableOrColumnExists(sqLiteConnection, tableName, columnName))
                {
                    return;
                }

                command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.IntegerType11}{AcConstants.Semicolon}";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The unit type column is a nullable Integer with no default; existing events read NULL
        /// until a value is written.
        /// </summary>
        private void createUnitTypeColumnExperimentEvents(SQLiteConnection sqLiteConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand(sqLiteConnection))
            {
                string tableName = AcConstants.ExperimentEventsTableName;
                string columnName = AcConstants.UnitTypeColumnHeader;

                if (IsTableOrColumnExists(sqLiteConnection, tableName, columnName))
                {
                    return;
                }

                command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.Integer} {AcConstants.Null}{AcConstants.Semicolon}";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The name column is a nullable String with no default, so existing users read NULL in it.
        /// </summary>
        private void createNameColumn(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string tableName = AcConstants.UsersTableName;
                string columnName = AcConstants.Name;

                if (IsTableOrColumnExists(connection, tableName, columnName))
                {
                    return;
                }

                command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.String} {AcConstants.Null}{AcConstants.Semicolon}";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// As with IsActive, the DefaultZero clause fills existing users with 0.
        /// </summary>
        private void createIsFirstLoginColumn(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string tableName = AcConstants.UsersTableName;
                string columnName = AcConstants.IsFirstLogin;

                if (IsTableOrColumnExists(connection, tableName, columnName))
                {
                    return;
                }

                command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.Integer} {AcConstants.Null} {AcConstants.DefaultZero}{AcConstants.Semicolon}";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Guarded like the other column helpers: it adds SensorKey as a nullable String only when
        /// the table-info check does not list it.
        /// </summary>
        private void createSettingDatasetsSensorUpdatesTable(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string tableName = AcConstants.SettingDatasetsSensorUpdatesTableName;
                string columnName = AcConstants.SensorKey;

                if (!IsTableOrColumnExists(connection, tableName, columnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {columnName} {AcConstants.String} {AcConstants.Null}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds the experiment data folder id column to the sensors table as a String with no
        /// default.
        /// </summary>
        private void createExperimentDataFolderIdColmnSensors(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string columnName = AcConstants.ExperimentDataFolderId;

                if (!IsTableOrColumnExists(connection, AcConstants.SensorsTableName, columnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.SensorsTableName} {AcConstants.Add} {columnName} {AcConstants.String}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs seven commands, none guarded by an existence check, so each call repeats them. The
        /// first command formats TableFormat four times, each with an override name and an
        /// IntegerType constant, and joins the four results with NewLine. The next four commands
        /// each concatenate pieces formatted from IntegerColumnTableFormat with one name and a
        /// series of numbers. The last two format ValueColumnTableFormat with the number 10.
        /// </summary>
        private void executeSettingDatasetsDefinition(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string tableFormat = AcConstants.TableFormat;
                command.CommandText = string.Join(AcConstants.NewLine,
                    string.Format(tableFormat, AcConstants.TargetAltitudeOverride, AcConstants.IntegerType13),
                    string.Format(tableFormat, AcConstants.TargetFlowOverride, AcConstants.IntegerType47),
                    string.Format(tableFormat, AcConstants.TargetPressureIncrease, AcConstants.IntegerType36),
                    string.Format(tableFormat, AcConstants.MinimumTestDuration, AcConstants.IntegerType69));
                command.ExecuteNonQuery();
                // tableFormat is reused for a second format; from here on, each piece takes a name
                // and an integer.
                tableFormat = AcConstants.IntegerColumnTableFormat;
                string commands = string.Empty;
                // Worked example: index runs from 0 to 12, so the format receives 1, 2, … 13, and
                // thirteen pieces are concatenated with nothing added between them beyond what the
                // format itself contains.
                for (var index = 0; index < 13; ++index)
                {
                    commands += string.Format(tableFormat, AcConstants.TargetAltitudeOverride, index + 1);
                }

                command.CommandText = commands;
                command.ExecuteNonQuery();
                // commands is reset before each batch so that one batch's pieces are not run again
                // with the next batch.
                commands = string.Empty;
                // Five pieces for the flow override, with the numbers 1, 5, 7, 8 and 9 passed as
                // given.
                var columnNames = new int[] { 1, 5, 7, 8, 9 };
                foreach (int columnName1 in columnNames)
                {
                    commands += string.Format(tableFormat, AcConstants.TargetFlowOverride, columnName1);
                }

                command.CommandText = commands;
                command.ExecuteNonQuery();
                commands = string.Empty;
                // Six pieces for the pressure increase, with 2, 5, 6, 7, 8 and 9.
                columnNames = new int[] { 2, 5, 6, 7, 8, 9 };
                foreach (int columnName2 in columnNames)
                {
                    commands += string.Format(tableFormat, AcConstants.TargetPressureIncrease, columnName2);
                }

                command.CommandText = commands;
                command.ExecuteNonQuery();
                commands = string.Empty;
                // Two pieces for the minimum test duration, with 7 and 9.
                columnNames = new int[] { 7, 9 };
                foreach (int columnName3 in columnNames)
                {
                    commands += string.Format(tableFormat, AcConstants.MinimumTestDuration, columnName3);
                }

                command.CommandText = commands;
                command.ExecuteNonQuery();
                // A third format, run as two separate commands with the number 10: once for the
                // flow override and once for the pressure increase.
                tableFormat = AcConstants.ValueColumnTableFormat;
                command.CommandText = string.Format(tableFormat, AcConstants.TargetFlowOverride, 10);
                command.ExecuteNonQuery();
                command.CommandText = string.Format(tableFormat, AcConstants.TargetPressureIncrease, 10);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Ensures the users table has RoleId, then fills it. When the Key column is present, rows
        /// whose Key equals IntegerType39 get the TargetPressureIncrease value and all other rows
        /// get TargetAltitudeOverride. When Key is absent, every row whose Name differs from
        /// IntegerType39 gets TargetAltitudeOverride, and the remaining rows keep their value.
        /// </summary>
        private void updateRoleId(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string tableName = AcConstants.UsersTableName;

                if (!IsTableOrColumnExists(connection, tableName, AcConstants.RoleId))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {tableName} {AcConstants.Add} {AcConstants.RoleId} {AcConstants.String} {AcConstants.Null}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }

                // Each check is a fresh table-info query. RoleId is always found here, because a
                // failed add above would already have thrown out of the method.
                if (IsTableOrColumnExists(connection, tableName, AcConstants.RoleId) && IsTableOrColumnExists(connection, tableName, AcConstants.Key))
                {
                    // The placeholders are escaped as {{0}} and {{1}}, so after interpolation the
                    // text still holds {0} and {1} for string.Format. The role value is inserted
                    // between single quotes and the key value is inserted bare.
                    command.CommandText = string.Format($"{AcConstants.UpdateSet} {tableName} {AcConstants.Set} {AcConstants.RoleId} = '{{0}}' {AcConstants.Where} {AcConstants.Key} = {{1}}{AcConstants.Semicolon}", AcConstants.TargetPressureIncrease, AcConstants.IntegerType39);
                    command.ExecuteNonQuery();
                    command.CommandText = string.Format($"{AcConstants.UpdateSet} {tableName} {AcConstants.Set} {AcConstants.RoleId} = '{{0}}' {AcConstants.Where} {AcConstants.Key} != {{1}}{AcConstants.Semicolon}", AcConstants.TargetAltitudeOverride, AcConstants.IntegerType39);
                    command.ExecuteNonQuery();
                }

                // Runs only when Key is absent, so on any one call at most one of the two update
                // branches runs.
                if (IsTableOrColumnExists(connection, tableName, AcConstants.RoleId) && !IsTableOrColumnExists(connection, tableName, AcConstants.Key))
                {
                    command.CommandText = string.Format($"{AcConstants.UpdateSet} {tableName} {AcConstants.Set} {AcConstants.RoleId} = '{{0}}' {AcConstants.Where} {AcConstants.Name} != {{1}}{AcConstants.Semicolon}", AcConstants.TargetAltitudeOverride, AcConstants.IntegerType39);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Rebuilds the users table from the RecreateUsersTable script, whose Events placeholder
        /// text is replaced by the users table definition. It runs only while the table has the Key
        /// column, which is after updateRoleId has used that column.
        /// </summary>
        private void recreateUsersTable(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                if (IsTableOrColumnExists(connection, AcConstants.UsersTableName, AcConstants.Key))
                {
                    command.CommandText = AcConstants.RecreateUsersTable
                        .Replace(AcConstants.Events, TableDefinition.GetUsersTableDefinition());
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs the UpdateUsersTable statement on every call, with no column check, right after the
        /// rebuild.
        /// </summary>
        private void updateUsersTable(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = AcConstants.UpdateUsersTable;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the whole standard flow updates definition text on every call, with no existence
        /// check.
        /// </summary>
        private void createSettingDatasetsStandardFlowUpdatesTable(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = AcConstants.SettingDatasetsStandardFlowUpdatesDefinition;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the whole users updates definition text on every call, with no existence check.
        /// </summary>
        private void createSettingDatasetsUsersUpdatesTable(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                command.CommandText = AcConstants.SettingDatasetsUsersUpdatesDefinition;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// IsDefault is added with the DefaultZero clause but no NULL clause, so existing setting
        /// datasets read 0.
        /// </summary>
        private void createIsDefaultColumnSettingDatasets(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string columnName = AcConstants.IsDefault;

                if (!IsTableOrColumnExists(connection, AcConstants.SettingDatasetsTableName, columnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.SettingDatasetsTableName} {AcConstants.Add} {columnName} {AcConstants.Integer} {AcConstants.DefaultZero}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Called from convertExperimentEventsTable, but it targets the experiment details table
        /// and adds a nullable String column there.
        /// </summary>
        private void createTestCreatorColumnExperimentDetails(SQLiteConnection sqLiteConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand(sqLiteConnection))
            {
                string columnName = AcConstants.TestCreatorColumnHeader;

                if (!IsTableOrColumnExists(sqLiteConnection, AcConstants.ExperimentDetailsTableName, columnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.ExperimentDetailsTableName} {AcConstants.Add} {columnName} {AcConstants.String} {AcConstants.Null}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Early-return form of the same check; the test authority column uses the IntegerType11
        /// type with no default.
        /// </summary>
        private void createTestAuthorityColumnExperimentDetails(SQLiteConnection sqLiteConnection)
        {
            using (SQLiteCommand command = new SQLiteCommand(sqLiteConnection))
            {
                if (IsTableOrColumnExists(sqLiteConnection, AcConstants.ExperimentDetailsTableName, AcConstants.TestAuthority))
                {
                    return;
                }

                command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.ExperimentDetailsTableName} {AcConstants.Add} {AcConstants.TestAuthority} {AcConstants.IntegerType11}{AcConstants.Semicolon}";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds two users columns independently. The timestamp column takes DefaultDateTime as the
        /// default for existing rows. The interval column is added only when neither the interval
        /// column nor the duration column exists, so a table that already has the duration column
        /// gets no interval column.
        /// </summary>
        private void createPasswordExpirationColumns(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                string columnName = AcConstants.PasswordExpirationTimestamp;

                if (!IsTableOrColumnExists(connection, AcConstants.UsersTableName, columnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.UsersTableName} {AcConstants.Add} {columnName} {AcConstants.String} {AcConstants.Default} {AcConstants.DefaultDateTime}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }

                columnName = AcConstants.PasswordExpirationInterval;

                if (!IsTableOrColumnExists(connection, AcConstants.UsersTableName, columnName)
                    && !IsTableOrColumnExists(connection, AcConstants.UsersTableName, AcConstants.PasswordExpirationDuration))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.UsersTableName} {AcConstants.Add} {columnName} {AcConstants.Integer} {AcConstants.Default} {AcConstants.SixtyValue}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Checks for the unit column and, if it is missing, runs the
        /// RecreateUsersTableWithPasswordExpirationUnit script with its Events placeholder replaced
        /// by the users table definition; once the column exists, a rerun does nothing.
        /// </summary>
        private void createPasswordExpirationUnitColumn(SQLiteConnection connection)
        {
            using (SQLiteCommand command = new SQLiteCommand(connection))
            {
                if (!IsTableOrColumnExists(connection, AcConstants.UsersTableName, AcConstants.PasswordExpirationUnit))
                {
                    command.CommandText = AcConstants.RecreateUsersTableWithPasswordExpirationUnit
                        .Replace(AcConstants.Events, TableDefinition.GetUsersTableDefinition());
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Works on the password security settings table through _connection. It adds the policy
        /// column when missing and, like createPasswordExpirationColumns, adds a nullable interval
        /// column only when neither the interval nor the duration column is present.
        /// </summary>
        private void convertPasswordSecuritySettingsTable()
        {
            using (SQLiteCommand command = new SQLiteCommand(_connection))
            {
                string policyColumnName = AcConstants.PasswordPolicy;
                string intervalColumnName = AcConstants.PasswordExpirationInterval;
                string durationColumnName = AcConstants.PasswordExpirationDuration;

                if (!IsTableOrColumnExists(_connection, AcConstants.PasswordSecuritySettingsTableName, policyColumnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.PasswordSecuritySettingsTableName} {AcConstants.Add} {policyColumnName} {AcConstants.String}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }

                if (!IsTableOrColumnExists(_connection, AcConstants.PasswordSecuritySettingsTableName, intervalColumnName)
                    && !IsTableOrColumnExists(_connection, AcConstants.PasswordSecuritySettingsTableName, durationColumnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.PasswordSecuritySettingsTableName} {AcConstants.Add} {intervalColumnName} {AcConstants.Integer} {AcConstants.Null}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs the rebuild script, with its PasswordSecuritySettings placeholder replaced by the
        /// table definition, only while the unit column is missing.
        /// </summary>
        private void recreatePasswordSecuritySettingsTable()
        {
            using (SQLiteCommand command = new SQLiteCommand(_connection))
            {
                if (!IsTableOrColumnExists(_connection, AcConstants.PasswordSecuritySettingsTableName, AcConstants.PasswordExpirationUnit))
                {
                    command.CommandText = AcConstants.RecreatePasswordSecuritySettingsTable
                        .Replace(AcConstants.PasswordSecuritySettings, TableDefinition.GetPasswordSecuritySettingsDefinition());
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds a nullable String parent folder id column to the master data experiment data folder
        /// table when it is missing.
        /// </summary>
        private void convertMasterDataExperimentDataFolderTable()
        {
            using (SQLiteCommand command = new SQLiteCommand(_connection))
            {
                string columnName = AcConstants.ParentFolderId;

                if (!IsTableOrColumnExists(_connection, AcConstants.MasterDataExperimentDataFolder, columnName))
                {
                    command.CommandText = $"{AcConstants.Alter} {AcConstants.Table} {AcConstants.MasterDataExperimentDataFolder} {AcConstants.Add} {columnName} {AcConstants.String} {AcConstants.Null}{AcConstants.Semicolon}";
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
