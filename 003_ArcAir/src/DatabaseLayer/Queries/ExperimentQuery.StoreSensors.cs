/*
 * Writes experiment measurements and sensor assignments into SQLite tables, and reads
 * per-experiment extra data back, as one part of the ExperimentQuery class. Each Store overload
 * builds a parameterized INSERT on the shared Connection.SqliteConnection, binds one value per
 * placeholder and awaits a single non-query, so one call adds at most one row. StoreSensors
 * prepares one Sensor INSERT with the timestamp and experiment id already bound. It then passes
 * that same command, in sensor order, to a helper for each sensor that has a measuring point.
 * StoreSensor4 shows such a helper adding its own columns and then executing. WriteToExcel loads
 * an experiment and its sensors and hands both to the Excel writer held in
 * m_experimentExcelFunctions.
 */
using Arc.Communication.Common.Data;
using ArcAir.DatabaseLayer;
using ArcAir.Models;
using CefSharp;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace ArcAir.DatabaseLayer.Queries
{
    public partial class ExperimentQuery
    {
        /// <summary>
        /// Inserts one Glucose row tied to experimentId and experimentEnumeration. The reading's
        /// four S, four ATR and four REF values, the two unit strings and the eight warning and
        /// error fields each map to one column.
        /// </summary>
        public async Task Store(GlucoseData glucoseData, string experimentId, int experimentEnumeration)
        {
            // A null reading is skipped silently: the task completes without creating a command or
            // touching the database, so callers can pass optional readings straight through.
            if (glucoseData == null)
                return;

            // The command borrows the shared connection, which must already be open for the
            // execute step to work. The using block disposes only the command, after the awaited
            // insert has finished, and leaves the connection available for the next query.
            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                // The 24 columns and the 24 placeholders are matched by position, and each
                // placeholder has a parameter added below under the same name. Adding or removing
                // a column means changing the column list, the VALUES list and the parameters
                // together.
                command.CommandText = @"INSERT INTO [Glucose] (
                                    [ExperimentConfigurationGuid],
                                    [ExperimentEnumeration],
                                    [S1Value],
                                    [S2Value],
                                    [S3Value],
                                    [S4Value],
                                    [ATR1Value],
                                    [ATR2Value],
                                    [ATR3Value],
                                    [ATR4Value],
                                    [ATRUnit],
                                    [REF1Value],
                                    [REF2Value],
                                    [REF3Value],
                                    [REF4Value],
                                    [REFUnit],
                                    [MeasurementWarnings],
	                                [CalibrationWarnings],
	                                [InterfaceWarnings],
	                                [HardwareWarnings],
	                                [MeasurementErrors],
	                                [CalibrationErrors],
	                                [InterfaceErrors],
	                                [HardwareErrors])
                                    VALUES (@ExperimentConfigurationGuid, @ExperimentEnumeration, @S1, @S2, @S3, @S4, @ATR1, @ATR2, @ATR3, @ATR4, @ATRUnit, @REF1, @REF2, @REF3, @REF4, @REFUnit, @MeasurementWarnings, @CalibrationWarnings, @InterfaceWarnings, @HardwareWarnings, @MeasurementErrors, @CalibrationErrors, @InterfaceErrors, @HardwareErrors)";

                // experimentId is bound as a string to the ExperimentConfigurationGuid column, so
                // the stored value is exactly the text the caller passed, with no GUID parsing or
                // reformatting on the way.
                command.Parameters.Add(new SQLiteParameter("@ExperimentConfigurationGuid", experimentId));
                command.Parameters.Add(new SQLiteParameter("@ExperimentEnumeration", experimentEnumeration));
                command.Parameters.Add(new SQLiteParameter("@S1", glucoseData.S1Value));
                command.Parameters.Add(new SQLiteParameter("@S2", glucoseData.S2Value));
                command.Parameters.Add(new SQLiteParameter("@S3", glucoseData.S3Value));
                command.Parameters.Add(new SQLiteParameter("@S4", glucoseData.S4Value));
                command.Parameters.Add(new SQLiteParameter("@ATR1", glucoseData.ATR1Value));
                command.Parameters.Add(new SQLiteParameter("@ATR2", glucoseData.ATR2Value));
                command.Parameters.Add(new SQLiteParameter("@ATR3", glucoseData.ATR3Value));
                command.Parameters.Add(new SQLiteParameter("@ATR4", glucoseData.ATR4Value));
                command.Parameters.Add(new SQLiteParameter("@ATRUnit", glucoseData.ATRUnit));
                command.Parameters.Add(new SQLiteParameter("@REF1", glucoseData.REF1Value));
                command.Parameters.Add(new SQLiteParameter("@REF2", glucoseData.REF2Value));
                command.Parameters.Add(new SQLiteParameter("@REF3", glucoseData.REF3Value));
                command.Parameters.Add(new SQLiteParameter("@REF4", glucoseData.REF4Value));
                command.Parameters.Add(new SQLiteParameter("@REFUnit", glucoseData.REFUnit));
                command.Parameters.Add(new SQLiteParameter("@MeasurementWarnings", glucoseData.MeasurementWarnings));
                command.Parameters.Add(new SQLiteParameter("@CalibrationWarnings", glucoseData.CalibrationWarnings));
                command.Parameters.Add(new SQLiteParameter("@InterfaceWarnings", glucoseData.InterfaceWarnings));
                command.Parameters.Add(new SQLiteParameter("@HardwareWarnings", glucoseData.HardwareWarnings));
                command.Parameters.Add(new SQLiteParameter("@MeasurementErrors", glucoseData.MeasurementErrors));
                command.Parameters.Add(new SQLiteParameter("@CalibrationErrors", glucoseData.CalibrationErrors));
                command.Parameters.Add(new SQLiteParameter("@InterfaceErrors", glucoseData.InterfaceErrors));
                command.Parameters.Add(new SQLiteParameter("@HardwareErrors", glucoseData.HardwareErrors));

                // Only this await runs the insert; if it throws, the exception propagates to the
                // caller and the using block still disposes the command.
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Inserts one Dencytee row for the experiment, with transmission and reflection readings
        /// each stored as a value column plus a unit column.
        /// </summary>
        public async Task Store(DencyteeData dencyteeData, string experimentId, int experimentEnumeration)
        {
            // Same null rule as the glucose overload: nothing is written and no error is raised.
            if (dencyteeData == null)
                return;

            using (var command = Connection.SqliteConnection.CreateCommand())
            {
                // The six columns, six placeholders and six parameters below are kept in step by
                // position and by name, so a change to one list has to be repeated in the other
                // two.
                command.CommandText = @"INSERT INTO [Dencytee] (
                                    [ExperimentConfigurationGuid],
                                    [ExperimentEnumeration],
                                    [TransmissionValue],
                                    [TransmissionUnit],
                                    [ReflectionValue],
                                    [ReflectionUnit]
                                )
                                VALUES (@ExperimentConfigurationGuid, @ExperimentEnumeration, @TransmissionValue, @TransmissionUnit, @ReflectionValue, @ReflectionUnit)";

                command.Parameters.Add(new SQLiteParameter("@ExperimentConfigurationGuid", experimentId));
                command.Parameters.Add(new SQLiteParameter("@ExperimentEnumeration", experimentEnumeration));
                command.Parameters.Add(new SQLiteParameter("@TransmissionValue", dencyteeData.TransmissionValue));
                command.Parameters.Add(new SQLiteParameter("@TransmissionUnit", dencyteeData.TransmissionUnit));
                command.Parameters.Add(new SQLiteParameter("@ReflectionValue", dencyteeData.ReflectionValue));
                command.Parameters.Add(new SQLiteParameter("@ReflectionUnit", dencyteeData.ReflectionUnit));
                // Runs the insert on the shared connection, after which the using block disposes
                // the command.
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Turns every remaining row of an already executed reader into one
        /// ExperimentStartExtraData, looking columns up by name. The query that produced the reader
        /// must therefore return columns named exactly like the properties used here.
        /// </summary>
        private static async Task<List<ExperimentStartExtraData>> ReadExtraData(SQLiteDataReader dataReader)
        {
            // An empty result set yields an empty list rather than null.
            var experiments = new List<ExperimentStartExtraData>();

            // Loops until ReadAsync reports no further row. The reader is neither closed nor
            // disposed here, so closing it stays with the caller.
            while (await dataReader.ReadAsync())
            {
                // nameof ties each column lookup to a property name, so renaming a property also
                // changes the column this expects. ExperimentId, IsWeldetixAdvanced, SensorType
                // and Guid are read through GetValue with a fixed type, while all other fields use
                // the OrNull readers for float, int, string or date.
                var experimentData = new ExperimentStartExtraData
                {
                    ExperimentId = dataReader.GetValue<string>(nameof(ExperimentStartExtraData.ExperimentId)),
                    CellFactor = dataReader.GetFloatOrNull(nameof(ExperimentStartExtraData.CellFactor)),
                    CellTypeMode = dataReader.GetStringOrNull(nameof(ExperimentStartExtraData.CellTypeMode)),
                    FHighUnit = dataReader.GetStringOrNull(nameof(ExperimentStartExtraData.FHighUnit)),
                    FHighValue = dataReader.GetFloatOrNull(nameof(ExperimentStartExtraData.FHighValue)),
                    FcUnit = dataReader.GetStringOrNull(nameof(ExperimentStartExtraData.FcUnit)),
                    FcValue = dataReader.GetFloatOrNull(nameof(ExperimentStartExtraData.FcValue)),
                    MovingAverage = dataReader.GetIntOrNull(nameof(ExperimentStartExtraData.MovingAverage)),
                    Offset = dataReader.GetFloatOrNull(nameof(ExperimentStartExtraData.Offset)),
                    SerialNumber = dataReader.GetStringOrNull(nameof(ExperimentStartExtraData.SerialNumber)),
                    FirmwareVersion = dataReader.GetStringOrNull(nameof(ExperimentStartExtraData.FirmwareVersion)),
                    ConnectionType = dataReader.GetStringOrNull(nameof(ExperimentStartExtraData.ConnectionType)),
                    CorrelationModel = dataReader.GetStringOrNull(nameof(ExperimentStartExtraData.CorrelationModel)),
                    ChecksumValue = dataReader.GetStringOrNull(nameof(ExperimentStartExtraData.ChecksumValue)),
                    CreationDateOfCorrelationModel = dataReader.GetDatetimeOrNull(nameof(ExperimentStartExtraData.CreationDateOfCorrelationModel)),
                    IsWeldetixAdvanced = dataReader.GetValue<bool>(nameof(ExperimentStartExtraData.IsWeldetixAdvanced)),
                    SensorType = dataReader.GetValue<string>(nameof(ExperimentStartExtraData.SensorType)),
                    Guid = dataReader.GetValue<string>(nameof(ExperimentStartExtraData.Guid))
                };

                experiments.Add(experimentData);
            }

            return experiments;
        }

        /// <summary>
        /// Exports one experiment to Excel. The experiment and its sensors are loaded from the
        /// database and wrapped with the software version and user mode. They are then passed, with
        /// the CefSharp JavaScript callback, to the Excel writer, whose string array is returned
        /// unchanged.
        /// </summary>
        public async Task<string[]> WriteToExcel(string guid, IJavascriptCallback callback,string softwareVersion,string userMode)
        {
            // The experiment is loaded by the raw guid string, before that string is parsed below.
            var experiment = await LoadExperimentById(guid);
            // Guid.Parse throws FormatException for text that is not a GUID. Because it runs after
            // the experiment load, a malformed id has already been used for that load by the time
            // this throws.
            var sensors = await GetSensorsByDevice(Guid.Parse(guid));
            
            var exportData = new ExperimentDataForExport
            {
                Experiment = experiment,
                SoftwareVersion = softwareVersion,
                UserMode = userMode,
                Sensors = sensors
            };
            // The writer's call is not awaited and returns its string array directly; only the two
            // loads above are asynchronous in this method.
            return m_experimentExcelFunctions.WriteToExcel(exportData, callback);
        }

        /// <summary>
        /// Writes the sensor assignment for an experiment: one command is prepared here and then
        /// shared by each per-sensor step.
        /// </summary>
        private async Task StoreSensors(ExperimentData experimentData)
        {
            using (var sqlCommand = Connection.SqliteConnection.CreateCommand())
            {
                // The statement lists four sensor column groups, connector assignments, a
                // temperature note and the selected temperature sensor. Here only Timestamp and
                // ExperimentConfigurationGuid are bound. The remaining named values go onto this
                // same command before it executes, as StoreSensor4 does for sensor 4's guid, note,
                // comment and temperature note.
                sqlCommand.CommandText = @"INSERT INTO [Sensor] (   [Timestamp]
                                                                , [ExperimentConfigurationGuid]
                                                                , [Schema_version]
                                                                , [MeasuringPointSensor1]
                                                                , [SensorSerialNumberSensor1]
                                                                , [NoteSensor1]
                                                                , [StartStopResultSensor1]
                                                                , [ImpedanceMagnitudeSensor1]
                                                                , [CircuitModelConfidenceSensor1]
                                                                , [MeasuringPointSensor2]
                                                                , [SensorSerialNumberSensor2]
                                                                , [NoteSensor2]
                                                                , [StartStopResultSensor2]
                                                                , [ImpedanceMagnitudeSensor2]
                                                                , [CircuitModelConfidenceSensor2]
                                                                , [MeasuringPointSensor3]
                                                                , [SensorSerialNumberSensor3]
                                                                , [NoteSensor3]
                                                                , [StartStopResultSensor3]
                                                                , [ImpedanceMagnitudeSensor3]
                                                                , [CircuitModelConfidenceSensor3]
                                                                , [MeasuringPointSensor4]
                                                                , [SensorSerialNumberSensor4]
                                                                , [NoteSensor4]
                                                                , [StartStopResultSensor4]
                                                                , [ImpedanceMagnitudeSensor4]
                                                                , [CircuitModelConfidenceSensor4]
                                                                , [GuidSensor1]
                                                                , [GuidSensor2]
                                                                , [GuidSensor3]
                                                                , [GuidSensor4]
                                                                , [CondPointSensor1]
                                                                , [CondSerialSensor1]
                                                                , [CondNoteSensor1]

                                                                , [CondPointSensor2]
                                                                , [CondSerialSensor2]
                                                                , [CondNoteSensor2]

                                                                , [CondPointSensor3]
                                                                , [CondSerialSensor3]
                                                                , [CondNoteSensor3]

                                                                , [CondPointSensor4]
                                                                , [CondSerialSensor4]
                                                                , [CondCommentSensor4]

                                                                , [ConnectorAssignmentSensor1]
                                                                , [ConnectorAssignmentSensor2]
                                                                , [ConnectorAssignmentSensor3]
                                                                , [ConnectorAssignmentSensor4]
                                                                , [NoteTemperature]
                                                                , [SelectedTemperatureSensorGuid])
                    VALUES (@Timestamp
                    ,@ExperimentConfigurationGuid
                    ,@Schema_version
                    ,@MeasuringPointSensor1
                    ,@SensorSerialNumberSensor1
                    ,@NoteSensor1
                    ,@StartStopResultSensor1
                    ,@ImpedanceMagnitudeSensor1
                    ,@CircuitModelConfidenceSensor1

                    ,@MeasuringPointSensor2
                    ,@SensorSerialNumberSensor2
                    ,@NoteSensor2
                    ,@StartStopResultSensor2
                    ,@ImpedanceMagnitudeSensor2
                    ,@CircuitModelConfidenceSensor2

                    ,@MeasuringPointSensor3
                    ,@SensorSerialNumberSensor3
                    ,@NoteSensor3
                    ,@StartStopResultSensor3
                    ,@ImpedanceMagnitudeSensor3
                    ,@CircuitModelConfidenceSensor3

                    ,@MeasuringPointSensor4
                    ,@SensorSerialNumberSensor4
                    ,@NoteSensor4
                    ,@StartStopResultSensor4
                    ,@ImpedanceMagnitudeSensor4
                    ,@CircuitModelConfidenceSensor4

                    ,@GuidSensor1
                    ,@GuidSensor2
                    ,@GuidSensor3
                    ,@GuidSensor4

                    ,@CondPointSensor1
                    ,@CondSerialSensor1
                    ,@CondNoteSensor1

                    ,@CondPointSensor2
                    ,@CondSerialSensor2
                    ,@CondNoteSensor2

                    ,@CondPointSensor3
                    ,@CondSerialSensor3
                    ,@CondNoteSensor3

                    ,@CondPointSensor4
                    ,@CondSerialSensor4
                    ,@CondCommentSensor4

                    ,@ConnectorAssignmentSensor1
                    ,@ConnectorAssignmentSensor2
                    ,@ConnectorAssignmentSensor3
                    ,@ConnectorAssignmentSensor4
                    ,@NoteTemperature
                    ,@SelectedTemperatureSensorGuid)";
                // Both shared parameters are added once, before any per-sensor call, so every call
                // receives a command that already holds them.
                sqlCommand.Parameters.Add(new SQLiteParameter("@Timestamp", experimentData.Timestamp));
                // ExperimentId is converted with ToString, so the column receives its text form.
                sqlCommand.Parameters.Add(new SQLiteParameter("@ExperimentConfigurationGuid", experimentData.ExperimentId.ToString()));

                // Sensors are checked in order 1 to 6, and each call is awaited before the next
                // check; a null or empty measuring point skips that index. For example, with
                // points set only for sensors 1 and 3, the helper runs with 1 and then 3, both
                // times on this one command. With all six empty, no call is made at all.
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor1))
                    await StoreSensor(experimentData, sqlCommand, 1);
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor2))
                    await StoreSensor(experimentData, sqlCommand, 2);
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor3))
                    await StoreSensor(experimentData, sqlCommand, 3);
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor4))
                    await StoreSensor(experimentData, sqlCommand, 4);
                // Indices 5 and 6 are checked the same way as 1 to 4 and passed to the same
                // helper.
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor5))
                    await StoreSensor(experimentData, sqlCommand, 5);
                if (!string.IsNullOrEmpty(experimentData.MeasuringPointSensor6))
                    await StoreSensor(experimentData, sqlCommand, 6);
            }
        }

        /// <summary>
        /// Adds sensor 4's guid, note and condition comment to a command that already holds the
        /// shared parameters. It then decides whether the temperature note belongs to this sensor
        /// and executes the command.
        /// </summary>
        private static async Task StoreSensor4(ExperimentData experimentData, SQLiteCommand sqlCommand, string selectedTemperatureSensorGuid)
        {
            sqlCommand.Parameters.Add(new SQLiteParameter("@GuidSensor4", experimentData.GuidSensor4));
            sqlCommand.Parameters.Add(new SQLiteParameter("@NoteSensor4", experimentData.NoteSensor4));
            // An empty or null condition comment is passed as a null value rather than an empty
            // string.
            sqlCommand.Parameters.Add(new SQLiteParameter("@CondCommentSensor4", string.IsNullOrEmpty(experimentData.CondCommentSensor4) ? null : experimentData.CondCommentSensor4));
            // The temperature note is written only when this sensor is the selected temperature
            // sensor, using an exact, case-sensitive string match. For example, selected "abc"
            // with GuidSensor4 "abc" stores NoteTemperature, while "ABC" against "abc" stores an
            // empty string. Two nulls compare equal, so the note is then stored.
            var value = selectedTemperatureSensorGuid == experimentData.GuidSensor4
                                        ? experimentData.NoteTemperature
                                        : string.Empty;
            sqlCommand.Parameters.Add(new SQLiteParameter("@NoteTemperature", value));
            // Executes the accumulated command. It is not disposed here and the parameters added
            // above are not removed, so cleanup is left to whoever created the command.
            await sqlCommand.ExecuteNonQueryAsync();
        }
    }
}
