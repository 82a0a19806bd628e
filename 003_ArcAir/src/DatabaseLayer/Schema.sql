-- Schema of a new ArcAir template (one SQLite file per template), run once when the file is created.
-- Tables and columns follow the SQL of the program and the JSON of its models.

PRAGMA user_version = 66;

CREATE TABLE DatabaseVersion (Version INTEGER PRIMARY KEY, Description TEXT);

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
    ModbusAddress TEXT, CommType TEXT, Pmc1Name TEXT, Pmc1Value TEXT, Pmc1Min TEXT, Pmc1Max TEXT, Pmc1Unit TEXT,
    PmcStatus TEXT, Pmc6Value TEXT, Pmc6Min TEXT, Pmc6Max TEXT, Pmc6Unit TEXT, CondUnit TEXT, CondMin TEXT, CondMax TEXT,
    FirmwareVersion TEXT, Pmc1ExperimentMin TEXT, Pmc1ExperimentMax TEXT, Pmc6ExperimentMin TEXT, Pmc6ExperimentMax TEXT,
    AxisOptions TEXT, RawSensorId TEXT, IsVCDSUWave INTEGER DEFAULT 0, IsDeleted INTEGER DEFAULT 0);
CREATE TABLE sensors (measuringPoint TEXT PRIMARY KEY);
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

CREATE TABLE Experiment (
    Id TEXT PRIMARY KEY, Name TEXT, BatchName TEXT, SamplingTime INTEGER, TemperatureSensor TEXT, StartDate TEXT,
    AutoScale INTEGER, Active INTEGER, ExportPath TEXT, DataLogin INTEGER, SortOrder INTEGER, ScaleStartX REAL,
    ScaleEndX REAL, Comment TEXT, AutomationProtocol TEXT);
CREATE TABLE SensorPosition (ExperimentId TEXT NOT NULL, Position INTEGER, Guid TEXT, IsVCDSUWave INTEGER DEFAULT 0);
CREATE TABLE ExperimentData (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, ExperimentId TEXT, Timestamp TEXT, TimestampMod TEXT, Note_Temperature TEXT);
CREATE TABLE Event (
    Id INTEGER PRIMARY KEY AUTOINCREMENT, ExperimentId TEXT, ExperimentDataId INTEGER, EventDatetime TEXT,
    FieldName TEXT, NewValue TEXT);
CREATE TABLE MEASUREMENT_CHANNEL (
    CHANNEL_NO INTEGER, EXPERIMENT_ID TEXT, SENSOR_NO INTEGER, IS_PRIMARY INTEGER, NAME TEXT, VALUE TEXT, UNIT TEXT,
    MIN TEXT, MAX TEXT);
CREATE TABLE WELDETIX_INTERVAL_VALUES (
    SENSOR_NO INTEGER, EXPERIMENT_ID TEXT, FREQUENCY TEXT, FREQUENCY_UNIT TEXT, PERMITTIVITY TEXT, PERMITTIVITY_UNT TEXT,
    CONDUCTIVITY TEXT, CONDUCTIVITY_UNIT TEXT);
CREATE TABLE Glucose (
    ExperimentConfigurationGuid TEXT, ExperimentEnumeration INTEGER, S1Value TEXT, S2Value TEXT, S3Value TEXT, S4Value TEXT,
    ATR1Value TEXT, ATR2Value TEXT, ATR3Value TEXT, ATR4Value TEXT, ATRUnit TEXT, REF1Value TEXT, REF2Value TEXT,
    REF3Value TEXT, REF4Value TEXT, REFUnit TEXT, MeasurementWarnings TEXT, CalibrationWarnings TEXT,
    InterfaceWarnings TEXT, HardwareWarnings TEXT, MeasurementErrors TEXT, CalibrationErrors TEXT,
    InterfaceErrors TEXT, HardwareErrors TEXT);
CREATE TABLE Dencytee (
    ExperimentConfigurationGuid TEXT, ExperimentEnumeration INTEGER, TransmissionValue TEXT, TransmissionUnit TEXT,
    ReflectionValue TEXT, ReflectionUnit TEXT);
CREATE TABLE YAxisConfiguration (Id INTEGER PRIMARY KEY, SensorNumberId TEXT);
CREATE TABLE AxisScale (Scale TEXT, Sensor TEXT);

CREATE TABLE weldetixData (
    weldetixLoggingId INTEGER NOT NULL, timestamp TEXT NOT NULL, measuringPoint TEXT, pmc1Name TEXT, pmc1Value TEXT,
    pmc1Min TEXT, pmc1Max TEXT, pmc1Unit TEXT, pmcStatus TEXT, pmc6Value TEXT, pmc6Min TEXT, pmc6Max TEXT, pmc6Unit TEXT,
    comment TEXT, events TEXT, weldetixData TEXT, PRIMARY KEY (weldetixLoggingId, timestamp));
CREATE TABLE weldetixLoggingConfiguration (
    id INTEGER PRIMARY KEY AUTOINCREMENT, batchName TEXT, cellFactor TEXT, cellTypeMode TEXT, comment TEXT, exportPath TEXT,
    fHighUnit TEXT, fHighValue TEXT, fcUnit TEXT, fcValue TEXT, loggingName TEXT, movingAverage TEXT, offset TEXT,
    samplingTime TEXT, serialNumber TEXT, user TEXT, createTime TEXT, rawSensorId TEXT);
CREATE TABLE weldetixChartConfiguration (
    rawSensorId TEXT PRIMARY KEY, pmc1MinValueY REAL, pmc1MaxValueY REAL, pmc6MinValueY REAL, pmc6MaxValueY REAL,
    condMinValueY REAL, condMaxValueY REAL, fScanMinValueY REAL, fScanMaxValueY REAL, isAutoScaleEnabled INTEGER);

-- Seed rows the program assumes.
INSERT INTO DatabaseVersion (Version, Description) VALUES (66, 'Created');
INSERT INTO Configuration (Id, SensorPassword, PreviousSensorPassword1, PreviousSensorPassword2, DefaultSensorPassword,
    ServiceSensorPassword, Lang) VALUES (1, '', '', '', '', '', 'en-us');
INSERT INTO Users (Id, Name, IsActive, IsFirstLogin) VALUES ('00000000-0000-0000-0000-000000000001', 'DefaultUser', 1, 0);
INSERT INTO Users (Id, Name, IsActive, IsFirstLogin, IsServiceUser) VALUES ('00000000-0000-0000-0000-000000000002', 'ServiceUser', 1, 0, 1);
INSERT INTO PasswordSecuritySettings VALUES (1, 12, 1, 1, 1, 3, 'Month', 1);
INSERT INTO AutoLogoutSettings VALUES (1, 0, 10);
INSERT INTO WiredConnectionSettings VALUES (1, 'Baudrate19200', 'ParityNone', 'StopBitTwo');
INSERT INTO GeneralInfo (Id) VALUES (1);
INSERT INTO ReportSettings (Id) VALUES (1);
