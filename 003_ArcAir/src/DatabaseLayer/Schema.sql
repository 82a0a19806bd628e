-- Schema of a new ArcAir template (one SQLite file per template), run once when the file is created.
-- Tables and columns follow the SQL of the program and the JSON of its models.

CREATE TABLE Configuration (
    Id INTEGER PRIMARY KEY,
    SensorPassword TEXT, PreviousSensorPassword1 TEXT, PreviousSensorPassword2 TEXT,
    DefaultSensorPassword TEXT, ServiceSensorPassword TEXT,
    Lang TEXT NOT NULL DEFAULT 'en-us', Version TEXT, Timestamp TEXT, IsVersionDowngradeTime INTEGER DEFAULT 0,
    ElectronicReportSigningEnabled INTEGER DEFAULT 0, AutomaticReportSigning INTEGER DEFAULT 0,
    DefaultExportPath TEXT, RemainingTime REAL DEFAULT 0);

CREATE TABLE Users (
    Id TEXT PRIMARY KEY, Name TEXT NOT NULL UNIQUE, FirstName TEXT, LastName TEXT, Organization TEXT,
    Password TEXT, Salt TEXT, IsActive INTEGER DEFAULT 1, RoleId TEXT, IsFirstLogin INTEGER DEFAULT 1,
    PasswordExpirationTimestamp TEXT, PasswordExpirationDuration INTEGER DEFAULT 0, PasswordExpirationUnit TEXT,
    IsServiceUser INTEGER DEFAULT 0);
CREATE TABLE Roles (Id TEXT PRIMARY KEY, Name TEXT NOT NULL, IsDefaultRole INTEGER DEFAULT 0);
CREATE TABLE Rights (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL);
CREATE TABLE RoleRights (RoleId TEXT NOT NULL, RightId INTEGER NOT NULL, PRIMARY KEY (RoleId, RightId));
CREATE TABLE PasswordSecuritySettings (
    Id INTEGER PRIMARY KEY, PasswordLevelLength INTEGER, PasswordLevelNumber INTEGER, PasswordLevelSpecialCharacters INTEGER,
    PasswordLevelUpperLowerCase INTEGER, PasswordExpirationDuration INTEGER, PasswordExpirationUnit TEXT,
    PasswordExpirationEnabled INTEGER);
CREATE TABLE PasswordHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, UserId TEXT, Password TEXT, Salt TEXT, CreateTime TEXT);
CREATE TABLE AutoLogoutSettings (Id INTEGER PRIMARY KEY, IsAutoLogoutEnabled INTEGER, AutoLogoutMinutes INTEGER);
CREATE TABLE UserSettings (UserId TEXT NOT NULL, Category TEXT NOT NULL, Settings TEXT, PRIMARY KEY (UserId, Category));
CREATE TABLE DefaultSettings (Category TEXT PRIMARY KEY, Settings TEXT);
CREATE TABLE ConfigurationProfiles (Id TEXT PRIMARY KEY, Name TEXT, Profile TEXT);

CREATE TABLE Processes (Id TEXT PRIMARY KEY, Name TEXT NOT NULL);
CREATE TABLE ProcessSensors (ProcessId TEXT NOT NULL, SensorGuid TEXT NOT NULL, PRIMARY KEY (ProcessId, SensorGuid));
CREATE TABLE UserProcesses (UserId TEXT NOT NULL, ProcessId TEXT NOT NULL, PRIMARY KEY (UserId, ProcessId));

CREATE TABLE Sensor (
    Guid TEXT PRIMARY KEY, SensorId TEXT, MeasuringPoint TEXT, UniqueSensorId TEXT, RfAddress TEXT, BtAddress TEXT,
    ModbusAddress INTEGER, CommType INTEGER, Pmc1Name TEXT, Pmc1Value REAL, Pmc1Min REAL, Pmc1Max REAL, Pmc1Unit TEXT,
    PmcStatus INTEGER, Pmc6Value REAL, Pmc6Min REAL, Pmc6Max REAL, Pmc6Unit TEXT, CondUnit TEXT, CondMin REAL, CondMax REAL,
    FirmwareVersion TEXT, Pmc1ExperimentMin REAL, Pmc1ExperimentMax REAL, Pmc6ExperimentMin REAL, Pmc6ExperimentMax REAL,
    AxisOptions TEXT, RawSensorId TEXT, IsVCDSUWave INTEGER DEFAULT 0, IsDeleted INTEGER DEFAULT 0);
CREATE TABLE UniqueSensorIdMap (
    Id INTEGER PRIMARY KEY, SensorRef TEXT, ExtensionNr TEXT, SerialNr TEXT, FullName TEXT, SensorType TEXT,
    Pmc1Name TEXT, Pmc2Name TEXT);

CREATE TABLE EventLog (
    Id TEXT PRIMARY KEY, Timestamp TEXT, EventName TEXT, UserId TEXT, ModifiedData TEXT, MachineId TEXT,
    DetailInfo TEXT, Comment TEXT, Information TEXT, CheckSum TEXT);
CREATE TABLE GeneralInfo (Id INTEGER PRIMARY KEY, LogLastSyncTime TEXT);
CREATE TABLE LastDeviceSynchronization (DeviceId TEXT PRIMARY KEY, DeviceName TEXT, LastAuditTrailSyncTime TEXT);

CREATE TABLE Reports (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, ReportType INTEGER, Timestamp TEXT, UserId TEXT, UserName TEXT, SensorGuid TEXT,
    SensorId TEXT, SensorType TEXT, MeasuringPoint TEXT, ArcViewSn TEXT, Printed INTEGER, IsSingleUse INTEGER,
    PrintDate INTEGER, Active INTEGER, Viewed INTEGER, ApprovedBy TEXT, ApproveTimeStamp TEXT,
    IsInAirVerification INTEGER DEFAULT 0, UnitMap TEXT, Transferred INTEGER DEFAULT 0);
CREATE TABLE ReportData (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, ReportId INTEGER NOT NULL, Register INTEGER, DataSource INTEGER,
    SubValidationNumber INTEGER, ValidationNumber INTEGER, Value BLOB);
CREATE TABLE ReportListInfos (ReportId INTEGER PRIMARY KEY, CurrentList TEXT, HintText TEXT, ReportType INTEGER);
CREATE TABLE ReportSettings (
    Id INTEGER PRIMARY KEY, Subtitle TEXT, ReportLogo TEXT, ReportLogoName TEXT, Notice TEXT, Color TEXT,
    CompanyName TEXT, Street TEXT, Zip TEXT, City TEXT, Country TEXT);
CREATE TABLE ReportUnitMap (Id INTEGER PRIMARY KEY AUTOINCREMENT, SensorId TEXT, SensorType TEXT, MeasuringPoint TEXT, UnitMap TEXT);

CREATE TABLE WeldetixLicence (
    LicenceId INTEGER NOT NULL, RawSensorId TEXT NOT NULL, SensorSerialNumber TEXT, LicenceType TEXT, State TEXT,
    PRIMARY KEY (LicenceId, RawSensorId));
CREATE TABLE WiredConnectionSettings (Id INTEGER PRIMARY KEY, Baudrate TEXT, Parity TEXT, Stopbits TEXT);
CREATE TABLE Rs485Devices (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, ManufacturerName TEXT, ProductName TEXT, FriendlyName TEXT, IsDefault INTEGER DEFAULT 0);

CREATE TABLE link_sensor (link_sensor_serial_number TEXT PRIMARY KEY);
CREATE TABLE instrument (
    link_sensor_serial_number TEXT NOT NULL, instrument_index INTEGER NOT NULL, unique_installation_id TEXT,
    unit REAL, offset REAL, gain REAL, airflow_unit TEXT, PRIMARY KEY (link_sensor_serial_number, instrument_index));
CREATE TABLE measurement (
    measurement_time TEXT NOT NULL, link_sensor_serial_number TEXT NOT NULL, instrument_index INTEGER NOT NULL,
    measurement_value TEXT, measurement_unit TEXT NOT NULL, measurement_speed TEXT, pitot_constant INTEGER, dpt_offset TEXT,
    PRIMARY KEY (measurement_time, link_sensor_serial_number, instrument_index, measurement_unit));

-- Experiments (ExperimentQuery and the Excel export). One row per experiment, sensor position and measurement.
CREATE TABLE Experiment (
    Id TEXT PRIMARY KEY, Name TEXT, BatchName TEXT, SamplingTime INTEGER, TemperatureSensor TEXT, StartDate TEXT,
    AutoScale INTEGER, Active INTEGER, ExportPath TEXT, DataLogin INTEGER, SortOrder INTEGER, ScaleStartX REAL,
    ScaleEndX REAL, Comment TEXT, AutomationProtocol TEXT, CreatedAt TEXT, FinishedAt TEXT, IsActive INTEGER,
    -- The start extra data is inserted INTO EXPERIMENT, which is this table (names ignore case); the trigger
    -- below moves such a row to ExperimentStartExtraData.
    EXPERIMENT_ID TEXT, CELL_FACTOR REAL, CELL_TYPE_MODE TEXT, SERIAL_NO TEXT, F_HIGH_UNIT TEXT, F_HIGH_VALUE REAL, FC_UNIT TEXT,
    FC_VALUE REAL, MOVING_AVERAGE INTEGER, OFFSET REAL, FIRW_VER TEXT, CONN_TYPE TEXT, CORRECT_MODEL TEXT, CHKSUM_VAL TEXT,
    CORRECT_MODEL_CREATION_DATE DATETIME, WELDETIX_ADVANCED INTEGER, SENSOR_TYPE TEXT, GUID TEXT);
CREATE TABLE ExperimentStartExtraData (
    ExperimentId TEXT, Guid TEXT, CellFactor REAL, CellTypeMode TEXT, SerialNumber TEXT, FHighUnit TEXT, FHighValue REAL,
    FcUnit TEXT, FcValue REAL, MovingAverage INTEGER, Offset REAL, FirmwareVersion TEXT, ConnectionType TEXT,
    CorrelationModel TEXT, ChecksumValue TEXT, CreationDateOfCorrelationModel DATETIME, IsWeldetixAdvanced INTEGER DEFAULT 0,
    SensorType TEXT);
CREATE TRIGGER ExperimentStartExtraInsert AFTER INSERT ON Experiment WHEN NEW.EXPERIMENT_ID IS NOT NULL BEGIN
    INSERT INTO ExperimentStartExtraData VALUES (NEW.EXPERIMENT_ID, NEW.GUID, NEW.CELL_FACTOR, NEW.CELL_TYPE_MODE, NEW.SERIAL_NO,
        NEW.F_HIGH_UNIT, NEW.F_HIGH_VALUE, NEW.FC_UNIT, NEW.FC_VALUE, NEW.MOVING_AVERAGE, NEW.OFFSET, NEW.FIRW_VER, NEW.CONN_TYPE,
        NEW.CORRECT_MODEL, NEW.CHKSUM_VAL, NEW.CORRECT_MODEL_CREATION_DATE, IFNULL(NEW.WELDETIX_ADVANCED, 0), NEW.SENSOR_TYPE);
    DELETE FROM Experiment WHERE rowid = NEW.rowid; END;
CREATE TABLE SensorPosition (ExperimentId TEXT NOT NULL, Position INTEGER, Guid TEXT, IsVCDSUWave INTEGER DEFAULT 0);
-- One row per sensor and sampling time; Sensor1..Sensor6 are the per-sensor views the queries write through.
-- SensorNumber is the N of the view SensorN that wrote the row (the record's sensor N); nothing sets Hidden.
CREATE TABLE ExperimentData (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, ExperimentId TEXT, Timestamp TEXT, TimestampMod TEXT, Note_Temperature TEXT,
    Guid TEXT, MeasuringPoint TEXT, Pmc1Name TEXT, Pmc1Value REAL, Pmc1Unit TEXT, SensorStatus TEXT, TemperatureValue REAL,
    TemperatureUnit TEXT, Note TEXT, CondValue REAL, CondUnit TEXT, CondComment TEXT, SensorNumber INTEGER, Hidden INTEGER DEFAULT 0);
CREATE VIEW Sensor1 AS SELECT Id, Timestamp, ExperimentId, Hidden, MeasuringPoint AS MeasuringPointSensor1, Guid AS GuidSensor1, Pmc1Name AS Pmc1NameSensor1, Pmc1Value AS Pmc1ValueSensor1, Pmc1Unit AS Pmc1UnitSensor1, SensorStatus AS SensorStatusSensor1, TemperatureValue AS TemperatureSensor1, TemperatureUnit AS TemperatureUnitSensor1, Note AS NoteSensor1, CondValue AS CondValueSensor1, CondUnit AS CondUnitSensor1, CondComment AS CondCommentSensor1 FROM ExperimentData WHERE SensorNumber = 1;
CREATE TRIGGER Sensor1Insert INSTEAD OF INSERT ON Sensor1 BEGIN INSERT INTO ExperimentData (SensorNumber, Timestamp, ExperimentId, MeasuringPoint, Guid, Pmc1Name, Pmc1Value, Pmc1Unit, SensorStatus, TemperatureValue, TemperatureUnit, Note, CondValue, CondUnit, CondComment)
    VALUES (1, NEW.Timestamp, NEW.ExperimentId, NEW.MeasuringPointSensor1, NEW.GuidSensor1, NEW.Pmc1NameSensor1, NEW.Pmc1ValueSensor1, NEW.Pmc1UnitSensor1, NEW.SensorStatusSensor1, NEW.TemperatureSensor1, NEW.TemperatureUnitSensor1, NEW.NoteSensor1, NEW.CondValueSensor1, NEW.CondUnitSensor1, NEW.CondCommentSensor1); END;
CREATE TRIGGER Sensor1Delete INSTEAD OF DELETE ON Sensor1 BEGIN DELETE FROM ExperimentData WHERE Id = OLD.Id; END;
CREATE VIEW Sensor2 AS SELECT Id, Timestamp, ExperimentId, Hidden, MeasuringPoint AS MeasuringPointSensor2, Guid AS GuidSensor2, Pmc1Name AS Pmc1NameSensor2, Pmc1Value AS Pmc1ValueSensor2, Pmc1Unit AS Pmc1UnitSensor2, SensorStatus AS SensorStatusSensor2, TemperatureValue AS TemperatureSensor2, TemperatureUnit AS TemperatureUnitSensor2, Note AS NoteSensor2, CondValue AS CondValueSensor2, CondUnit AS CondUnitSensor2, CondComment AS CondCommentSensor2 FROM ExperimentData WHERE SensorNumber = 2;
CREATE TRIGGER Sensor2Insert INSTEAD OF INSERT ON Sensor2 BEGIN INSERT INTO ExperimentData (SensorNumber, Timestamp, ExperimentId, MeasuringPoint, Guid, Pmc1Name, Pmc1Value, Pmc1Unit, SensorStatus, TemperatureValue, TemperatureUnit, Note, CondValue, CondUnit, CondComment)
    VALUES (2, NEW.Timestamp, NEW.ExperimentId, NEW.MeasuringPointSensor2, NEW.GuidSensor2, NEW.Pmc1NameSensor2, NEW.Pmc1ValueSensor2, NEW.Pmc1UnitSensor2, NEW.SensorStatusSensor2, NEW.TemperatureSensor2, NEW.TemperatureUnitSensor2, NEW.NoteSensor2, NEW.CondValueSensor2, NEW.CondUnitSensor2, NEW.CondCommentSensor2); END;
CREATE TRIGGER Sensor2Delete INSTEAD OF DELETE ON Sensor2 BEGIN DELETE FROM ExperimentData WHERE Id = OLD.Id; END;
CREATE VIEW Sensor3 AS SELECT Id, Timestamp, ExperimentId, Hidden, MeasuringPoint AS MeasuringPointSensor3, Guid AS GuidSensor3, Pmc1Name AS Pmc1NameSensor3, Pmc1Value AS Pmc1ValueSensor3, Pmc1Unit AS Pmc1UnitSensor3, SensorStatus AS SensorStatusSensor3, TemperatureValue AS TemperatureSensor3, TemperatureUnit AS TemperatureUnitSensor3, Note AS NoteSensor3, CondValue AS CondValueSensor3, CondUnit AS CondUnitSensor3, CondComment AS CondCommentSensor3 FROM ExperimentData WHERE SensorNumber = 3;
CREATE TRIGGER Sensor3Insert INSTEAD OF INSERT ON Sensor3 BEGIN INSERT INTO ExperimentData (SensorNumber, Timestamp, ExperimentId, MeasuringPoint, Guid, Pmc1Name, Pmc1Value, Pmc1Unit, SensorStatus, TemperatureValue, TemperatureUnit, Note, CondValue, CondUnit, CondComment)
    VALUES (3, NEW.Timestamp, NEW.ExperimentId, NEW.MeasuringPointSensor3, NEW.GuidSensor3, NEW.Pmc1NameSensor3, NEW.Pmc1ValueSensor3, NEW.Pmc1UnitSensor3, NEW.SensorStatusSensor3, NEW.TemperatureSensor3, NEW.TemperatureUnitSensor3, NEW.NoteSensor3, NEW.CondValueSensor3, NEW.CondUnitSensor3, NEW.CondCommentSensor3); END;
CREATE TRIGGER Sensor3Delete INSTEAD OF DELETE ON Sensor3 BEGIN DELETE FROM ExperimentData WHERE Id = OLD.Id; END;
CREATE VIEW Sensor4 AS SELECT Id, Timestamp, ExperimentId, Hidden, MeasuringPoint AS MeasuringPointSensor4, Guid AS GuidSensor4, Pmc1Name AS Pmc1NameSensor4, Pmc1Value AS Pmc1ValueSensor4, Pmc1Unit AS Pmc1UnitSensor4, SensorStatus AS SensorStatusSensor4, TemperatureValue AS TemperatureSensor4, TemperatureUnit AS TemperatureUnitSensor4, Note AS NoteSensor4, CondValue AS CondValueSensor4, CondUnit AS CondUnitSensor4, CondComment AS CondCommentSensor4 FROM ExperimentData WHERE SensorNumber = 4;
CREATE TRIGGER Sensor4Insert INSTEAD OF INSERT ON Sensor4 BEGIN INSERT INTO ExperimentData (SensorNumber, Timestamp, ExperimentId, MeasuringPoint, Guid, Pmc1Name, Pmc1Value, Pmc1Unit, SensorStatus, TemperatureValue, TemperatureUnit, Note, CondValue, CondUnit, CondComment)
    VALUES (4, NEW.Timestamp, NEW.ExperimentId, NEW.MeasuringPointSensor4, NEW.GuidSensor4, NEW.Pmc1NameSensor4, NEW.Pmc1ValueSensor4, NEW.Pmc1UnitSensor4, NEW.SensorStatusSensor4, NEW.TemperatureSensor4, NEW.TemperatureUnitSensor4, NEW.NoteSensor4, NEW.CondValueSensor4, NEW.CondUnitSensor4, NEW.CondCommentSensor4); END;
CREATE TRIGGER Sensor4Delete INSTEAD OF DELETE ON Sensor4 BEGIN DELETE FROM ExperimentData WHERE Id = OLD.Id; END;
CREATE VIEW Sensor5 AS SELECT Id, Timestamp, ExperimentId, Hidden, MeasuringPoint AS MeasuringPointSensor5, Guid AS GuidSensor5, Pmc1Name AS Pmc1NameSensor5, Pmc1Value AS Pmc1ValueSensor5, Pmc1Unit AS Pmc1UnitSensor5, SensorStatus AS SensorStatusSensor5, TemperatureValue AS TemperatureSensor5, TemperatureUnit AS TemperatureUnitSensor5, Note AS NoteSensor5, CondValue AS CondValueSensor5, CondUnit AS CondUnitSensor5, CondComment AS CondCommentSensor5 FROM ExperimentData WHERE SensorNumber = 5;
CREATE TRIGGER Sensor5Insert INSTEAD OF INSERT ON Sensor5 BEGIN INSERT INTO ExperimentData (SensorNumber, Timestamp, ExperimentId, MeasuringPoint, Guid, Pmc1Name, Pmc1Value, Pmc1Unit, SensorStatus, TemperatureValue, TemperatureUnit, Note, CondValue, CondUnit, CondComment)
    VALUES (5, NEW.Timestamp, NEW.ExperimentId, NEW.MeasuringPointSensor5, NEW.GuidSensor5, NEW.Pmc1NameSensor5, NEW.Pmc1ValueSensor5, NEW.Pmc1UnitSensor5, NEW.SensorStatusSensor5, NEW.TemperatureSensor5, NEW.TemperatureUnitSensor5, NEW.NoteSensor5, NEW.CondValueSensor5, NEW.CondUnitSensor5, NEW.CondCommentSensor5); END;
CREATE TRIGGER Sensor5Delete INSTEAD OF DELETE ON Sensor5 BEGIN DELETE FROM ExperimentData WHERE Id = OLD.Id; END;
CREATE VIEW Sensor6 AS SELECT Id, Timestamp, ExperimentId, Hidden, MeasuringPoint AS MeasuringPointSensor6, Guid AS GuidSensor6, Pmc1Name AS Pmc1NameSensor6, Pmc1Value AS Pmc1ValueSensor6, Pmc1Unit AS Pmc1UnitSensor6, SensorStatus AS SensorStatusSensor6, TemperatureValue AS TemperatureSensor6, TemperatureUnit AS TemperatureUnitSensor6, Note AS NoteSensor6, CondValue AS CondValueSensor6, CondUnit AS CondUnitSensor6, CondComment AS CondCommentSensor6 FROM ExperimentData WHERE SensorNumber = 6;
CREATE TRIGGER Sensor6Insert INSTEAD OF INSERT ON Sensor6 BEGIN INSERT INTO ExperimentData (SensorNumber, Timestamp, ExperimentId, MeasuringPoint, Guid, Pmc1Name, Pmc1Value, Pmc1Unit, SensorStatus, TemperatureValue, TemperatureUnit, Note, CondValue, CondUnit, CondComment)
    VALUES (6, NEW.Timestamp, NEW.ExperimentId, NEW.MeasuringPointSensor6, NEW.GuidSensor6, NEW.Pmc1NameSensor6, NEW.Pmc1ValueSensor6, NEW.Pmc1UnitSensor6, NEW.SensorStatusSensor6, NEW.TemperatureSensor6, NEW.TemperatureUnitSensor6, NEW.NoteSensor6, NEW.CondValueSensor6, NEW.CondUnitSensor6, NEW.CondCommentSensor6); END;
CREATE TRIGGER Sensor6Delete INSTEAD OF DELETE ON Sensor6 BEGIN DELETE FROM ExperimentData WHERE Id = OLD.Id; END;
CREATE TABLE Event (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, ExperimentId TEXT, ExperimentDataId INTEGER, EventDatetime TEXT,
    FieldName TEXT, NewValue REAL);
CREATE TABLE MEASUREMENT_CHANNEL (
    CHANNEL_NO INTEGER, EXPERIMENT_ID TEXT, SENSOR_NO INTEGER, IS_PRIMARY INTEGER, NAME TEXT, VALUE REAL, UNIT TEXT,
    MIN REAL, MAX REAL);
CREATE TABLE WELDETIX_INTERVAL_VALUES (
    SENSOR_NO INTEGER, EXPERIMENT_ID TEXT, FREQUENCY REAL, FREQUENCY_UNIT TEXT, PERMITTIVITY REAL, PERMITTIVITY_UNT TEXT,
    CONDUCTIVITY REAL, CONDUCTIVITY_UNIT TEXT);
CREATE TABLE Glucose (
    ExperimentConfigurationGuid TEXT, ExperimentEnumeration INTEGER, S1Value REAL, S2Value REAL, S3Value REAL, S4Value REAL,
    ATR1Value REAL, ATR2Value REAL, ATR3Value REAL, ATR4Value REAL, ATRUnit TEXT, REF1Value REAL, REF2Value REAL,
    REF3Value REAL, REF4Value REAL, REFUnit TEXT, MeasurementWarnings INTEGER, CalibrationWarnings INTEGER,
    InterfaceWarnings INTEGER, HardwareWarnings INTEGER, MeasurementErrors INTEGER, CalibrationErrors INTEGER,
    InterfaceErrors INTEGER, HardwareErrors INTEGER, Lactate REAL, LactateUnit TEXT);
CREATE TABLE Dencytee (
    ExperimentConfigurationGuid TEXT, ExperimentEnumeration INTEGER, TransmissionValue REAL, TransmissionUnit TEXT,
    ReflectionValue REAL, ReflectionUnit TEXT);
CREATE TRIGGER ExperimentDelete AFTER DELETE ON Experiment BEGIN
    DELETE FROM SensorPosition WHERE ExperimentId = OLD.Id; DELETE FROM ExperimentStartExtraData WHERE ExperimentId = OLD.Id;
    DELETE FROM MEASUREMENT_CHANNEL WHERE EXPERIMENT_ID = OLD.Id; DELETE FROM WELDETIX_INTERVAL_VALUES WHERE EXPERIMENT_ID = OLD.Id;
    DELETE FROM Glucose WHERE ExperimentConfigurationGuid = OLD.Id; DELETE FROM Dencytee WHERE ExperimentConfigurationGuid = OLD.Id; END;
-- What the Excel export and the event list read, in their column names.
CREATE VIEW WeldetixMeasurementChannel AS SELECT m.*, m.EXPERIMENT_ID AS ExperimentId, d.Guid, d.MeasuringPoint, d.Timestamp
    FROM MEASUREMENT_CHANNEL m JOIN ExperimentData d ON d.Id = m.SENSOR_NO;
CREATE VIEW WeldetixFScanValue AS SELECT w.*, w.EXPERIMENT_ID AS ExperimentId, d.Guid, d.MeasuringPoint, d.Timestamp
    FROM WELDETIX_INTERVAL_VALUES w JOIN ExperimentData d ON d.Id = w.SENSOR_NO;
CREATE VIEW GlucoseData AS SELECT g.*, g.ExperimentConfigurationGuid AS ExperimentId FROM Glucose g;
CREATE VIEW DencyteeData AS SELECT t.*, t.ExperimentConfigurationGuid AS ExperimentId FROM Dencytee t;
CREATE VIEW ExperimentEvents AS SELECT e.ExperimentId, d.Guid, d.MeasuringPoint, d.Timestamp, e.FieldName AS EventName,
    e.EventDatetime AS EventTime, e.NewValue AS EventValue FROM Event e JOIN ExperimentData d ON d.Id = e.ExperimentDataId;
-- The event list matches events by experiment id in Guid and joins the sampling times.
CREATE VIEW Events_ AS SELECT e.ExperimentId AS Guid, e.FieldName AS EventName, e.EventDatetime AS EventTime,
    e.NewValue AS EventValue, d.MeasuringPoint, d.Timestamp AS ExperimentData_Timestamp
    FROM Event e JOIN ExperimentData d ON d.Id = e.ExperimentDataId;
CREATE VIEW ExperimentData_ AS SELECT DISTINCT Timestamp AS TimestampsString FROM ExperimentData;
CREATE TABLE YAxisConfiguration (Id INTEGER PRIMARY KEY, SensorNumberId TEXT);

-- Seed rows the program assumes.
INSERT INTO Configuration (Id, SensorPassword, PreviousSensorPassword1, PreviousSensorPassword2, DefaultSensorPassword,
    ServiceSensorPassword, Lang) VALUES (1, '', '', '', '', '', 'en-us');
INSERT INTO Users (Id, Name, IsActive, IsFirstLogin) VALUES ('00000000-0000-0000-0000-000000000001', 'DefaultUser', 1, 0);
INSERT INTO Users (Id, Name, IsActive, IsFirstLogin, IsServiceUser) VALUES ('00000000-0000-0000-0000-000000000002', 'ServiceUser', 1, 0, 1);
INSERT INTO PasswordSecuritySettings VALUES (1, 12, 1, 1, 1, 3, 'Month', 1);
INSERT INTO AutoLogoutSettings VALUES (1, 0, 10);
INSERT INTO WiredConnectionSettings VALUES (1, 'Baudrate19200', 'ParityNone', 'StopBitTwo');
INSERT INTO GeneralInfo (Id) VALUES (1);
INSERT INTO ReportSettings (Id) VALUES (1);
