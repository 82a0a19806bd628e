/*
 * Exposes the database connection to a JSON-speaking caller. Most methods deserialize a JSON
 * argument into a model, call the matching DatabaseConnection method, and serialize the result
 * back to a JSON string. A few methods work with files: they read Weldetix licence, calibration
 * and verification files into JSON, and write a calibration CSV. Each method handles parse
 * failures in its own way: some log a warning and fall back to defaults, some return null, false
 * or an empty string, and others let the exception propagate. ResetFactorySettings chains several
 * writes to restore default language, sensor password, security, auto-logout and wired connection
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ArcAir.BusinessLogic.Reports.Models;
using ArcAir.Common;
using ArcAir.Logging;
using ArcAir.Models;
using ArcAir.Models.AuditTrail;
using ArcAir.Models.WeldetixCalibration;
using ArcAir.Models.WeldetixLicences;
using ArcAir.Models.WeldetixVerification;
using Arc.Common.Interfaces;
using Arc.Common.Util;
using Newtonsoft.Json;

namespace ArcAir.DatabaseLayer
{
    /// <summary>
    /// Holds no state besides the connection and a logger. Methods read Connection at call time, so
    /// assigning a new connection through the property redirects every later call.
    /// </summary>
    public class DataAccess
    {
        private readonly ILoggingAdapter loggingAdapter;
        private DatabaseConnection _connection;

        public DataAccess(DatabaseConnection connection)
        {
            // GetType() returns the runtime type, so a subclass gets a logger named after itself
            // rather than DataAccess.
            loggingAdapter = LoggingFactory.Instance.GetLoggingAdapter(GetType());

            Connection = connection;
        }

        public DatabaseConnection Connection
        {
            get => _connection;
            set => _connection = value;
        }

        public void SaveVersion(string version)
        {
            Connection.SaveVersion(version);
        }

        public double LoadRemainingTime()
        {
            return Connection.LoadRemainingTime();
        }
        
        public void UpdateMeasuringPoint(string guid, string newMeasuringPoint)
        {
            Connection.UpdateMeasuringPoint(guid, newMeasuringPoint);
        }
        
        public bool IsMeasuringPointExisting(string newMeasuringPoint)
        {
            return Connection.IsMeasuringPointExisting(newMeasuringPoint);
        }

        public string LoadCheckedReports()
        {
            return JsonConvert.SerializeObject(Connection.LoadReports());
        }

        public string LoadReports()
        {
            return JsonConvert.SerializeObject(Connection.LoadReports());
        }
        
        public string LoadUsers()
        {
            return JsonConvert.SerializeObject(Connection.LoadUsers());
        }

        /// <summary>
        /// True only when at least one user exists whose Name is not "DefaultUser". A list
        /// holding only the default user counts as having no users. The Count test is redundant,
        /// because a non-null Find result implies Count &gt; 0.
        /// </summary>
        public bool HasUsers()
        {
            List<User> users = Connection.LoadUsers();
            int usersCount = users.Count;
            bool isNotDefaultUser = users.Find(user => user.Name != "DefaultUser") != null;
            return (usersCount > 0 && isNotDefaultUser);
        }

        public string LoadAllUsers()
        {
            return JsonConvert.SerializeObject(Connection.LoadAllUsers());
        }

        public string SaveUser(string userJson)
        {
            var user = JsonConvert.DeserializeObject<User>(userJson);
            // Input that deserializes to null, such as the JSON text "null", skips the database
            // and returns the JSON text "null".
            if (user != null)
            {
                return JsonConvert.SerializeObject(Connection.SaveUser(user));
            }

            return JsonConvert.SerializeObject(null);
        }

        public void SaveProcess(string processJson)
        {
            Process process = JsonConvert.DeserializeObject<Process>(processJson);
            Connection.SaveProcess(process);
        }

        public string LoadProcesses()
        {
            return JsonConvert.SerializeObject(Connection.LoadProcesses());
        }

        public void DeleteProcess(string processId)
        {
            Connection.DeleteProcess(processId);
        }

        public void SaveSensorPwd(string sensorPassword)
        {
            // The connection receives the AES-encrypted form. ResetFactorySettings passes its
            // already encrypted default to the same SaveSensorPassword call.
            string encrypted = EncryptAndDecrypt.EncryptAes(sensorPassword);
            Connection.SaveSensorPassword(encrypted);
        }

        public string LoadRights()
        {
            return JsonConvert.SerializeObject(Connection.LoadRights());
        }

        public string SaveListReport(string reportJson, string additionalReportListInfos)
        {
            // The returned id is formatted with the invariant culture, so the caller gets plain
            // digits whatever the machine locale.
            return Connection.SaveListReport(reportJson, additionalReportListInfos).ToString(CultureInfo.InvariantCulture);
        }
        public void ReportsTransferSuccess()
        {
            Connection.ReportsTransferSuccess();
        }

        public void ReportsTransferError()
        {
            Connection.ReportsTransferError();
        }

        public string SaveReport(string reportJson, string reportDataJson)
        {
            var report = JsonConvert.DeserializeObject<Report>(reportJson);
            var reportData = JsonConvert.DeserializeObject<List<ReportData>>(reportDataJson);

            List<ValidationRegister> registerDataList = new List<ValidationRegister>();
            foreach (ReportData reportDataElement in reportData)
            {
                // Each register value arrives as a hex string. It is converted to bytes in Value
                // and ValueAsString is cleared, so the connection receives only the byte form;
                // "0AFF" becomes {0x0A, 0xFF}.
                reportDataElement.RegisterData.Value = StringToByteArray(reportDataElement.RegisterData.ValueAsString);
                reportDataElement.RegisterData.ValueAsString = null;

                registerDataList.Add(reportDataElement.RegisterData);
            }

            int lastInsertedReportId = Connection.SaveReport(report, reportData);
            return lastInsertedReportId.ToString(CultureInfo.InvariantCulture);
        }

        public static byte[] StringToByteArray(string hex)
        {
            // Reads two characters per byte in base 16, so "1F20" gives {0x1F, 0x20} and an empty
            // string gives an empty array. With an odd length the last Substring asks for two
            // characters where one remains and throws ArgumentOutOfRangeException. A non-hex pair
            // makes Convert.ToByte throw FormatException.
            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        public string GetAttachedProcesses(string guid)
        {
            return JsonConvert.SerializeObject(Connection.GetAttachedProcesses(guid));
        }

        public bool DeleteSensor(string measuringPoint)
        {
            return Connection.DeleteSensor(measuringPoint);
        }

        public string LoadReportSettings()
        {
            return JsonConvert.SerializeObject(Connection.LoadReportSettings());
        }
        public void SaveReportSettings(string reportSettingsJson)
        {
            var reportSettings = JsonConvert.DeserializeObject<ReportSettings>(reportSettingsJson);
            Connection.SaveReportSettings(reportSettings);
        }

        public void SaveLang(string lang)
        {
            Connection.SaveLang(lang);
        }

        public void SaveAutomaticReportSigning(bool electronicReportSigningEnabled)
        {
            Connection.SaveAutomaticReportSigning(electronicReportSigningEnabled);
        }

        public bool FetchAutomaticReportSigning()
        {
            return Connection.FetchAutomaticReportSigning();
        }

        public string DeleteReports(string reportIdsJson)
        {
            List<string> reportIds = JsonConvert.DeserializeObject<List<string>>(reportIdsJson);

            // Ids are deleted one by one in list order. An exception from any delete stops the
            // loop and propagates, and the ids handled before it stay deleted.
            foreach (string reportId in reportIds)
            {
                Connection.DeleteReport(reportId);
            }

            // The JSON text "true" is returned whenever the loop finishes, including for an empty
            // list "[]".
            return JsonConvert.SerializeObject(true);
        }

        public string SaveConfigurationProfile(string configurationProfileJson)
        {
            var configurationProfile = JsonConvert.DeserializeObject<ConfigurationProfile>(configurationProfileJson);
            // Only Id, Name and Profile of the parsed profile reach the connection.
            return JsonConvert.SerializeObject(Connection.SaveConfigurationProfile(configurationProfile.Id, configurationProfile.Name, configurationProfile.Profile));
        }

        public string LoadConfigProfiles()
        {
            return JsonConvert.SerializeObject(Connection.LoadConfigProfiles());
        }

        public bool DeleteConfigurationProfile(string profileId)
        {
            return Connection.DeleteConfigurationProfile(profileId);
        }

        /// <summary>
        /// Settings are passed in and returned as raw strings, with no JSON conversion here; the
        /// same holds for the settings methods that follow.
        /// </summary>
        public string LoadDefaultSettings(string category)
        {
            return Connection.LoadDefaultSettings(category);
        }

        public string LoadUserSettings(string userId, string category)
        {
            return Connection.LoadUserSettings(userId, category);
        }

        public bool SaveDefaultSettings(string category, string settings)
        {
            return Connection.SaveDefaultSettings(category, settings);
        }

        public bool DeleteUserSettings(string userId)
        {
            return Connection.DeleteUserSettings(userId);
        }

        public bool SaveUserSettings(string userId, string category, string settings)
        {
            return Connection.SaveUserSettings(userId, category, settings);
        }

        public string LoadRoles()
        {
            return JsonConvert.SerializeObject(Connection.LoadRoles());
        }

        public bool SaveRole(string roleJson)
        {
            Role role = JsonConvert.DeserializeObject<Role>(roleJson);
            // Short-circuits: for a null role the connection is not called and false is returned.
            return (role != null && Connection.SaveRole(role));
        }

        public bool DeleteRole(string roleId)
        {
            return Connection.DeleteRole(roleId);
        }

        public string FetchPasswordSettings()
        {
            return JsonConvert.SerializeObject(Connection.FetchPasswordSettings());
        }

        public void UpdateSecuritySettings(string securitySettingsObject)
        {
            PasswordSecuritySettings securitySettings;
            // Malformed JSON is logged and replaced by a default-constructed
            // PasswordSecuritySettings. That object is still passed to the connection below rather
            // than the update being skipped.
            try
            {
                securitySettings = JsonConvert.DeserializeObject<PasswordSecuritySettings>(securitySettingsObject);
            }
            catch (JsonException e)
            {
                loggingAdapter.Warning(e.Message);
                securitySettings = new PasswordSecuritySettings();
            }

            Connection.UpdateSecuritySettings(securitySettings);
        }

        public bool SaveEventLog(string eventLogJson)
        {
            // Any exception, whether from parsing or from the connection's save, is logged and
            // turns into false. A null event log also gives false without reaching the database.
            try
            {
                EventLog eventLog = JsonConvert.DeserializeObject<EventLog>(eventLogJson);
                return eventLog != null && Connection.SaveEventLog(eventLog);
            }
            catch (Exception e)
            {
                loggingAdapter.Warning(e.Message);
            }

            return false;
        }
        
        public string LoadAuditTrail()
        {
            return JsonConvert.SerializeObject(Connection.LoadAuditTrail());
        }
        
        public bool SaveAuditTrails(string auditTrailsJson)
        {
            // A null parse result, for example from the JSON text "null", gives false. Otherwise
            // each entry is saved in order and the per-entry results of SaveEventLog are ignored,
            // so true comes back even for an empty array. Unlike SaveEventLog, exceptions are not
            // caught here.
            EventLog[] auditTrails = JsonConvert.DeserializeObject<EventLog[]>(auditTrailsJson);
            if (auditTrails == null)
            {
                return false;
            }
            
            foreach (EventLog auditTrail in auditTrails)
            {
                Connection.SaveEventLog(auditTrail);
            }
            
            return true;
        }
        
        public void ApproveReportBy(long reportId, string userString)
        {
            // The user is passed on as parsed, with no null check.
            User user = JsonConvert.DeserializeObject<User>(userString);
            Connection.ApproveReportBy(reportId, user);
        }
        public string GetAutoLogoutSettings()
        {
            return JsonConvert.SerializeObject(Connection.GetAutoLogoutSettings());
        }

        public void UpdateAutoLogoutSettings(string autoLogoutSettingsObject)
        {
            AutoLogoutSettings autoLogoutSettings;
            // Same fallback as UpdateSecuritySettings, except that the parse error is not logged.
            try {
                autoLogoutSettings = JsonConvert.DeserializeObject<AutoLogoutSettings>(autoLogoutSettingsObject);
            }
            catch (JsonException) {
                autoLogoutSettings = new AutoLogoutSettings();
            }

            Connection.UpdateAutoLogoutSettings(autoLogoutSettings);
        }

        public string GetGeneralInfo()
        {
            return JsonConvert.SerializeObject(Connection.GetGeneralInfo());
        }

        public void UpdateGeneralInfo(string generalInfoObject)
        {
            GeneralInfo generalInfo = JsonConvert.DeserializeObject<GeneralInfo>(generalInfoObject);
            Connection.UpdateGeneralInfo(generalInfo);
        }

        public string GetLastDeviceSynchronizations(string deviceId)
        {
            return JsonConvert.SerializeObject(Connection.GetLastDeviceSynchronizations(deviceId));
        }

        public void UpdateLastDeviceSynchronizations(string lastSync)
        {
            LastDeviceSynchronization lastDeviceSynchronization = JsonConvert.DeserializeObject<LastDeviceSynchronization>(lastSync);
            Connection.UpdateLastDeviceSynchronizations(lastDeviceSynchronization);
        }

        public void UpdateDefaultExportPath(string defaultExportPath)
        {
            Connection.UpdateDefaultExportPath(defaultExportPath);
        }

        public string GetDefaultExportPath()
        {
            return Connection.GetDefaultExportPath();
        }

        public string GetWeldetixLicencesFileData(string fileName)
        {
            // Only IOException and JsonException are caught; they turn into null after a warning.
            // Exceptions of other types, from reading the file or from the LicencesFileData
            // constructor, propagate.
            try
            {
                LicencesFileData licencesFileData = new LicencesFileData(File.ReadAllLines(fileName));
                return JsonConvert.SerializeObject(licencesFileData);
            }
            catch (IOException e)
            {
                loggingAdapter.Warning("GetWeldetixLicencesFileData(..) - {msg} : {stackTrace}", e.Message, e.StackTrace);
            }
            catch (JsonException e)
            {
                loggingAdapter.Warning("GetWeldetixLicencesFileData(..) - {msg} : {stackTrace}", e.Message, e.StackTrace);
            }

            return null;
        }

        public string GetWeldetixVerificationTestConfig()
        {
            // The path is relative, so it is resolved against the process's current directory, one
            // level up and into Program/conf. The file is parsed into
            // WeldetixVerificationTestConfig and serialized again, so the result carries the
            // model's members rather than the raw text. With default settings, members the model
            // lacks are dropped. Read and parse errors return null without logging.
            if (File.Exists(Path.Combine("..", "Program", "conf", "WeldetixVerificationConfig.json")))
            {
                string textFromFile;
                try { textFromFile =  File.ReadAllText(Path.Combine("..", "Program", "conf", "WeldetixVerificationConfig.json")); }
                catch (IOException) { return null;}

                string weldetixVerificationConfigText;
                try
                {
                    WeldetixVerificationTestConfig weldetixVerificationTestConfig = JsonConvert.DeserializeObject<WeldetixVerificationTestConfig>(textFromFile);
                    weldetixVerificationConfigText = JsonConvert.SerializeObject(weldetixVerificationTestConfig);
                }
                catch (JsonException) { return null; }

                return weldetixVerificationConfigText;
            }
            else
            {
                return null;
            }
        }

        public string GetWeldetixCalibrationConfig()
        {
            string weldetixCalibrationConfigText;
            try
            {
                string textFromFile = File.ReadAllText(Path.Combine("..", "Program", "conf", "WeldetixCalibrationConfig.json"));
                // MissingMemberHandling.Error makes any member in the file that
                // WeldetixCalibrationConfig lacks throw a JsonSerializationException. That is a
                // JsonException, so it ends in a logged warning and null, whereas the verification
                // config silently drops such members.
                var settings = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error };
                WeldetixCalibrationConfig weldetixCalibrationConfig = JsonConvert.DeserializeObject<WeldetixCalibrationConfig>(textFromFile, settings);
                weldetixCalibrationConfigText = JsonConvert.SerializeObject(weldetixCalibrationConfig);
            }
            catch (IOException e)
            {
                loggingAdapter.Warning("GetWeldetixCalibrationConfig(..) - {msg} : {stackTrace}", e.Message, e.StackTrace);
                return null;
            }
            catch (JsonException e)
            {
                loggingAdapter.Warning("GetWeldetixCalibrationConfig(..) - {msg} : {stackTrace}", e.Message, e.StackTrace);
                return null;
            }

            return weldetixCalibrationConfigText;
        }

        public string GetWeldetixCalibrationFileData(string fileName, string reverseUnitMap)
        {
            try
            {
                // Any failure returns the exception's Message instead of JSON, so the caller has
                // to tell the two kinds of result apart by their content.
                WeldetixCalibrationFileData weldetixCalibrationFileData = new WeldetixCalibrationFileData(File.ReadAllLines(fileName), reverseUnitMap);
                return JsonConvert.SerializeObject(weldetixCalibrationFileData);
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        public bool SaveWeldetixCalibrationFile(string fileData, string path)
        {
            WeldetixCalibrationFileData weldetixCalibrationFileData;
            try
            {
                weldetixCalibrationFileData = JsonConvert.DeserializeObject<WeldetixCalibrationFileData>(fileData);
            }
            catch (JsonException) { return false; }

            // An empty sensor id or an empty path gives false before any file is touched.
            if (string.IsNullOrEmpty(weldetixCalibrationFileData.SensorId) || string.IsNullOrEmpty(path))
                return false;

            try
            {
                // A separator is appended when missing, so the prefix test matches whole folder
                // names: for path "C:\cal" the base is "C:\cal\", and a file in "C:\calx" does not
                // pass. GetFullPath collapses ".." segments in the sensor id before the test. A
                // result outside the base folder returns false without writing, and the comparison
                // ignores case.
                string baseFolder = Path.GetFullPath(Path.EndsInDirectorySeparator(path) ? path : (path + Path.DirectorySeparatorChar));
                string sensorFileName = Path.GetFullPath(baseFolder + weldetixCalibrationFileData.SensorId + ".csv");
                if (!sensorFileName.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    return false;

                // File.CreateText overwrites an existing file of that name. The layout is
                // "#name;id", a blank line, "#Condensator_Factor;factor", a blank line, then a
                // Ccal block and a Gcal block. Each block is a "#Xcal [unit]" header, a frequency
                // row and one row per calibration point.
                StreamWriter streamWriter = File.CreateText(sensorFileName);

                streamWriter.WriteLine("#{0};{1}", weldetixCalibrationFileData.Sensorname, weldetixCalibrationFileData.SensorId);
                streamWriter.WriteLine();
                streamWriter.WriteLine("#Condensator_Factor;{0}", WeldetixCalibrationFileHelper.ToFloatString(weldetixCalibrationFileData.ProbeFactor));
                streamWriter.WriteLine();
                streamWriter.WriteLine("#Ccal [{0}]", weldetixCalibrationFileData.UnitCcal);

                foreach (FrequencyInformation frequencyInformation in weldetixCalibrationFileData.FrequencyInformation)
                {
                    // Each frequency is written as its value and unit followed by ";", so two
                    // frequencies 10 and 20 kHz give "10 kHz;20 kHz;".
                    streamWriter.Write("{0} {1};", WeldetixCalibrationFileHelper.ToFloatString(frequencyInformation.FrequencyValue), frequencyInformation.FrequencyUnit);
                }
                streamWriter.WriteLine();

                // Rows follow the order of CalibrationPoints. A value lines up under its frequency
                // only if each point lists its values in the same order as FrequencyInformation.
                foreach (CalibrationPointData calibrationPointData in weldetixCalibrationFileData.CalibrationPoints)
                {
                    foreach (FrequencyDependentData frequencyDependentData in calibrationPointData.FrequencyDependentValues)
                    {
                        // Each value is written as "value;", so a point with values 1.5 and 2.5 is
                        // written as "1.5;2.5;". The Gcal block below follows the same pattern.
                        streamWriter.Write("{0};", WeldetixCalibrationFileHelper.ToFloatString(frequencyDependentData.CcalValue));
                    }
                    streamWriter.WriteLine();
                }

                // This blank line separates the Ccal block from the Gcal header.
                streamWriter.WriteLine();

                streamWriter.WriteLine("#Gcal [{0}]", weldetixCalibrationFileData.UnitGcal);

                // The frequency row is written again unchanged, giving the Gcal block the same
                // column header as the Ccal block.
                foreach (FrequencyInformation frequencyInformation in weldetixCalibrationFileData.FrequencyInformation)
                {
                    streamWriter.Write("{0} {1};", WeldetixCalibrationFileHelper.ToFloatString(frequencyInformation.FrequencyValue), frequencyInformation.FrequencyUnit);
                }
                streamWriter.WriteLine();

                foreach (CalibrationPointData calibrationPointData in weldetixCalibrationFileData.CalibrationPoints)
                {
                    foreach (FrequencyDependentData frequencyDependentData in calibrationPointData.FrequencyDependentValues)
                    {
                        streamWriter.Write("{0};", WeldetixCalibrationFileHelper.ToFloatString(frequencyDependentData.GcalValue));
                    }
                    streamWriter.WriteLine();
                }

                // Closing the writer flushes its buffered text to the file. Only IOException is
                // turned into false below.
                streamWriter.Close();
            }
            catch (IOException)
            {
                return false;
            }

            return true;
        }

        public void SaveActiveWeldetixLicence(string sensorLicenceListJson)
        {
            try
            {
                // Only JSON errors are caught and logged; exceptions of other types from the
                // connection call propagate.
                List<SensorLicence> sensorLicenceList = JsonConvert.DeserializeObject<List<SensorLicence>>(sensorLicenceListJson);
                Connection.SaveActiveWeldetixLicence(sensorLicenceList);
            }
            catch (JsonException e)
            {
                loggingAdapter.Warning(e.Message);
            }
        }

        public string GetAvailableWeldetixSensors(string ownSensorId)
        {
            try
            {
                // A serialization failure is logged and returns String.Empty rather than null.
                // Exceptions of other types from the connection propagate.
                var availableWeldetixSensors = Connection.GetAvailableWeldetixSensors(ownSensorId);
                return JsonConvert.SerializeObject(availableWeldetixSensors);
            }
            catch (JsonException e)
            {
                loggingAdapter.Warning(e.Message);
                return String.Empty;
            }
        }

        public void RemoveTransferredWeldetixLicenceBy(string sensorLicence)
        {
            try
            {
                // Every exception, from parsing or from the connection, is logged and swallowed,
                // so the caller gets no sign of failure.
                Connection.RemoveTransferredWeldetixLicenceBy(JsonConvert.DeserializeObject<SensorLicence>(sensorLicence));
            }
            catch (Exception e)
            {
                loggingAdapter.Warning(e.Message);
            }
        }

        public string GetWiredConnectionSettings()
        {
            return JsonConvert.SerializeObject(Connection.GetWiredConnectionSettings());
        }

        public bool SaveWiredConnectionSettings(string settings)
        {
            // Parsed without a try block, so a JsonException propagates to the caller;
            // SaveRs485Devices below behaves the same.
            var connectionSettings = JsonConvert.DeserializeObject<WiredConnectionSettings>(settings);
            return Connection.SaveWiredConnectionSettings(connectionSettings);
        }

        public string LoadRs485Devices()
        {
            return JsonConvert.SerializeObject(Connection.LoadRs485Devices());
        }

        public bool SaveRs485Devices(string devices)
        {
            var rs485Devices = JsonConvert.DeserializeObject<List<Rs485Device>>(devices);
            return Connection.SaveRs485Devices(rs485Devices);
        }

        public string ResetFactorySettings(string userId)
        {
            // userId arrives as a JSON string literal, so a caller sending "\"u1\"" gets u1 here.
            var userIdString = JsonConvert.DeserializeObject<string>(userId);
            var language = "en-us";

            // The steps run in a fixed order with nothing rolled back, so an exception at any step
            // leaves the earlier steps applied. Language comes first, then the config file, user
            // settings, sensor password, security, auto-logout and wired connection settings.
            Connection.SaveLang(language);

            // The config file is looked up under the machine-wide common application data folder.
            string configFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlrivelWorkingDirectory", "ArcAir.exe.config");

            var config = ConfigurationFileHelper.Instance.GetConfiguration(configFilename);
            // The key is in the settings file from its first start (ConfigurationFileHelper writes it
            // there); a file without it throws here before the remaining resets run.
            config.AppSettings.Settings["ElectronicReportSigningEnabled"].Value = "True";

            ConfigurationFileHelper.Instance.SaveConfiguration();

            // The outcome is not checked here; it is only reported as userSettings in the
            // response.
            bool userSettingsDeleted = DeleteUserSettings(userIdString);

            Configuration configuration = Connection.LoadConfiguration();
            // The default is written in the same encrypted form that SaveSensorPwd stores, and is
            // decrypted only to be returned to the caller.
            Connection.SaveSensorPassword(configuration.DefaultSensorPassword);
            string defaultSensorPassword = EncryptAndDecrypt.DecryptAes(configuration.DefaultSensorPassword);

            // These defaults, like the auto-logout and connection defaults below, are also
            // returned in the response.
            var securitySettings = new PasswordSecuritySettings
            {
                PasswordLevelLength = 12,
                PasswordLevelNumber = true,
                PasswordLevelSpecialCharacters = true,
                PasswordLevelUpperLowerCase = true,
                PasswordExpirationEnabled = true,
                PasswordExpirationDuration = 3,
                PasswordExpirationUnit = "Month"
            };

            Connection.UpdateSecuritySettings(securitySettings);

            var autoLogoutSettings = new AutoLogoutSettings
            {
                IsAutoLogoutEnabled = false,
                AutoLogoutMinutes = 10
            };

            Connection.UpdateAutoLogoutSettings(autoLogoutSettings);

            var connectionSettings = new WiredConnectionSettings
            {
                Baudrate = Baudrate.Baudrate19200,
                Parity = Parity.ParityNone,
                Stopbits = Stopbits.StopBitTwo
            };

            bool success = Connection.SaveWiredConnectionSettings(connectionSettings);

            // The response mixes values and results: wiredConnectionSettings is the boolean
            // outcome of the save, connection carries the settings object, and sensorPassword is
            // the decrypted default.
            return JsonConvert.SerializeObject(new
            {
                lang = language, sensorPassword = defaultSensorPassword, securitySettings = securitySettings,
                autoLogoutSettings = autoLogoutSettings, wiredConnectionSettings = success, connection = connectionSettings,
                userSettings = userSettingsDeleted
            });
        }

        public string FetchPasswordHistory(string userId)
        {
            return JsonConvert.SerializeObject(Connection.FetchPasswordHistory(userId));
        }

        public void SavePasswordHistory(string entryJson)
        {
            PasswordHistory entry = JsonConvert.DeserializeObject<PasswordHistory>(entryJson);
            // A null entry, for example from the JSON text "null", is skipped without any signal
            // to the caller.
            if (entry != null)
            {
                Connection.SavePasswordHistory(entry);
            }
        }
    }
}
