/*
 * Keeps the list of recent database files as one comma-separated setting in a configuration file
 * under the common application-data folder, and opens, creates and copies database files, running
 * file dialogs and message boxes through the WPF dispatcher. The first entry of the list is the
 * current database. When that first entry changes, SaveDatabasePaths refuses the switch if a lock
 * file already sits beside the new database; otherwise it replaces the old lock file with a new
 * hidden one holding the machine name and UTC time. AddDatabase and CreateNewDatabase return a
 * list reordered by GetNewDbPaths and capped at five, without saving it. At start-up OpenDb opens
 * the first stored path, and if its schema is rejected, CheckLatestDatabase moves once to a new
 * numbered file and reopens.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using ArcAir.Common;
using ArcAir.Common.Util;
using ArcAir.DatabaseLayer;
using ArcAir.Logging;
using ArcAir.Logging.Extensions;
using ArcAir.Resources;
using Arc.Common.Interfaces;
using Arc.Common.Util;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using ArcAir.Models;
using Configuration = System.Configuration.Configuration;
using ILogger = Serilog.ILogger;

namespace ArcAir.BusinessLogic
{
    /// <summary>
    /// This class is for database functions
    /// </summary>
    public class DatabaseService
    {
        /// <summary>
        /// Loaded once from the app-data config file; the database path list lives in it under
        /// ArcAirConfiguration.KeyDatabasePaths and is read and changed in memory by the path
        /// methods here.
        /// </summary>
        private readonly Configuration configuration;
        private readonly DatabaseConnection database;
        /// <summary>
        /// Only stored and returned by the setter and getter pair below; nothing else in this class
        /// reads it.
        /// </summary>
        private bool changeDbInLaboratorMode;
        private readonly String applicationDataFolder;
        /// <summary>
        /// Set when CheckLatestDatabase switches to a new file and never cleared, so that fallback
        /// runs at most once per instance and its recursive OpenDb call cannot repeat it.
        /// </summary>
        private bool dbLockRetry;
        /// <summary>
        /// Instance adapter used for handled failures that are logged and swallowed; the static
        /// Serilog logger below is used where exceptions are logged and rethrown.
        /// </summary>
        private readonly ILoggingAdapter logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseService" /> class.
        /// </summary>
        /// <param name="databaseConnection">The database connection.</param>
        public DatabaseService(DatabaseConnection databaseConnection)
        {
            logger = LoggingFactory.Instance.GetLoggingAdapter(GetType());
            this.database = databaseConnection;
            this.applicationDataFolder =
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Strings.AppDataSubfolder;
            // CreateDirectory does nothing if the folder already exists; it runs first so the
            // configuration file path built inside that folder points to an existing directory.
            Directory.CreateDirectory(this.applicationDataFolder);
            this.configuration = this.GetConfigurationFile();
            this.dbLockRetry = false;
            // Must follow the configuration load: the check reads the path setting and, when it is
            // empty, stores the default database path through SaveDatabasePaths.
            this.CheckAppSettingsForDatabasePaths();
        }

        /// <summary>
        /// PublicationOnly lets threads that race here each build a logger without locking, and the
        /// first one published is kept.
        /// </summary>
        private static Lazy<ILogger> Logger { get; } =
            new Lazy<ILogger>(Serilog.Log.ForContext<DatabaseService>, LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Sets the is database in laboratory mode.
        /// </summary>
        /// <param name="isLaboratory">if set to <c>true</c> [is laboratory].</param>
        public void SetChangeDbInLaboratorMode(bool isLaboratory)
        {
            this.changeDbInLaboratorMode = isLaboratory;
        }

        public bool GetChangeDbInLaboratorMode()
        {
            return this.changeDbInLaboratorMode;
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <returns></returns>
        public string GetFullConfig()
        {
            // An empty user table sends the UI to the add-user tab instead of the user tab.
            var userPage = this.database.LoadUsers().Count == 0 ? Strings.AddUserTab : Strings.UserTab;

            var config = this.database.LoadConfiguration();
            // The five sensor passwords are decrypted in place on the loaded object, so the
            // returned JSON carries the decrypted values.
            config.SensorPassword = EncryptAndDecrypt.DecryptAes(config.SensorPassword);
            config.PreviousSensorPassword1 = EncryptAndDecrypt.DecryptAes(config.PreviousSensorPassword1);
            config.PreviousSensorPassword2 = EncryptAndDecrypt.DecryptAes(config.PreviousSensorPassword2);
            config.DefaultSensorPassword = EncryptAndDecrypt.DecryptAes(config.DefaultSensorPassword);
            config.ServiceSensorPassword = EncryptAndDecrypt.DecryptAes(config.ServiceSensorPassword);

            // The anonymous object serialises with its member names as JSON keys, giving
            // permission and configurations.
            return JsonConvert.SerializeObject(
                new
                {
                    permission = userPage,
                    configurations = config,
                });
        }

        /// <summary>
        /// Gets the language configuration.
        /// </summary>
        /// <returns></returns>
        public string GetLanguageConfig()
        {
            return this.database.LoadLanguageConfiguration();
        }

        /// <summary>
        /// Gets the service user.
        /// </summary>
        /// <returns></returns>
        public string GetServiceUser()
        {
            return JsonConvert.SerializeObject(this.database.GetServiceUser());
        }

        /// <summary>
        /// Gets the path of the folder.
        /// </summary>
        /// <returns>Path of the folder</returns>
        public string GetFolderPath()
        {
            string folder = string.Empty;
            // Invoke blocks until the dialog closes on the UI thread, so folder is already set
            // when it is returned; a cancelled dialog, or a null Dispatcher skipped by ?., leaves
            // it empty.
            Application.Current.Dispatcher?.Invoke(() =>
            {
                var cofd = new CommonOpenFileDialog { IsFolderPicker = true };
                if (cofd.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    folder = cofd.FileName;
                }
            });

            return folder;
        }

        public void SaveDatabasePaths(string paths)
        {
            try
            {
                // Lock path of the first stored database; it is empty when no path setting exists
                // or the setting holds only blanks, and then no lock file is checked or written.
                var previousDbLockPath = this.GetCurrentLockFilePath();
                var lockFilePath = string.Empty;
                var isDifferentLockFile = false;
                if (previousDbLockPath != string.Empty)
                {
                    // The comparison ignores case, so C:\Db\A and c:\db\a count as the same lock
                    // and skip the lock check.
                    lockFilePath = this.ReplaceExtensionOfFirstPath(paths);
                    isDifferentLockFile = !string.Equals(
                        previousDbLockPath,
                        lockFilePath,
                        StringComparison.InvariantCultureIgnoreCase);
                }

                // A lock file at a different new first database means it is claimed; its first
                // line goes into the exception, and the setting is left unchanged.
                if (isDifferentLockFile && File.Exists(lockFilePath))
                {
                    throw new DatabaseLockException(File.ReadAllLines(lockFilePath)[0]);
                }

                // The new value is stored in memory after the lock check; it reaches disk only
                // through the SaveConfiguration call below.
                var databasePathsSetting = this.configuration.AppSettings.Settings[ArcAirConfiguration.KeyDatabasePaths];
                if (databasePathsSetting == null)
                {
                    this.configuration.AppSettings.Settings.Add(ArcAirConfiguration.KeyDatabasePaths, paths);
                }
                else
                {
                    databasePathsSetting.Value = paths;
                }

                try
                {
                    // Failures from here on are only logged, so the new paths stay in the
                    // in-memory configuration even if saving or lock handling fails.
                    ConfigurationFileHelper.Instance.SaveConfiguration();

                    // Start with a clean lock status.
                    if (!string.IsNullOrEmpty(previousDbLockPath))
                    {
                        // When the first database is unchanged, the previous and new lock paths
                        // are equal, so the lock file is deleted and recreated with a fresh
                        // timestamp.
                        if (File.Exists(previousDbLockPath))
                        {
                            File.Delete(previousDbLockPath);
                        }

                        if (!File.Exists(lockFilePath))
                        {
                            using (StreamWriter sw = File.CreateText(lockFilePath))
                            {
                                sw.WriteLine(Environment.MachineName);
                                sw.WriteLine(DateTime.UtcNow);
                            }

                            File.SetAttributes(lockFilePath, FileAttributes.Hidden);
                        }
                    }
                }
                catch (Exception exceptionFileDeletion)
                {
                    this.logger.Warning(Strings.ErrorRemovingDbLock, exceptionFileDeletion.Message);
                }
            }
            catch (Exception e)
            {
                // Every failure above, including DatabaseLockException, is logged here with the
                // paths and then rethrown to the caller.
                string msg = string.Format(Constants.LogExceptionSaveDatabasePathsFailed, paths);
                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(e, msg);
                }

                throw;
            }
        }

        /// <summary>
        /// Adds the database.
        /// </summary>
        /// <returns></returns>
        public string AddDatabase()
        {
            try
            {
                try
                {
                    string dbPath = string.Empty;

                    var cofdSelectFile = new CommonOpenFileDialog { IsFolderPicker = false };
                    cofdSelectFile.Filters.Add(new CommonFileDialogFilter(Strings.SqliteSupportedFiles, Strings.SqliteFilterPattern));

                    string allDatabasePaths = this.GetAllDatabasePathRecords();
                    Application.Current.Dispatcher?.Invoke(() =>
                    {
                        if (cofdSelectFile.ShowDialog() == CommonFileDialogResult.Ok)
                        {
                            dbPath = cofdSelectFile.FileName;
                        }
                    });

                    // A cancelled dialog leaves dbPath empty, which ValidateDatabaseName rejects
                    // without a message box; a name that does not match the pattern shows one.
                    if (!this.ValidateDatabaseName(Path.GetFileName(dbPath)))
                    {
                        return string.Empty;
                    }

                    // Returns the list with the chosen file moved to the front; it is not saved
                    // here.
                    return this.GetNewDbPaths(allDatabasePaths, dbPath);
                }
                catch (DatabaseLockException)
                {
                    // Lock exceptions skip the catch-all below and reach the outer handler, which
                    // logs and rethrows them; any other error becomes an empty string.
                    throw;
                }
                catch (Exception e)
                {
                    this.logger.Warning(Strings.UnableToAddNewDatabasePath, e.Message);
                    return string.Empty;
                }
            }
            catch (Exception exception)
            {
                string msg = string.Format(Constants.LogExceptionAddDatabaseFailed);
                if (Logger.Value.IsEnabled(Serilog.Events.LogEventLevel.Warning))
                {
                    Logger.Value.Warning(exception, msg);
                }

                throw;
            }
        }

        /// <summary>
        /// Creates the new database.
        /// </summary>
        /// <returns></returns>
        public string CreateNewDatabase()
        {
            string dbPath = string.Empty;
            string allDbPaths = this.GetAllDatabasePathRecords();

            // AlwaysAppendDefaultExtension makes the dialog add the default extension when the
            // user types a name without one.
            var cofdSaveFile = new CommonSaveFileDialog { AlwaysAppendDefaultExtension = true,
                DefaultExtension = Strings.Sqlite };
            cofdSaveFile.Filters.Add(new CommonFileDialogFilter(Strings.SqliteSupportedFiles, Strings.SqliteFilterPattern));
            Application.Current.Dispatcher?.Invoke(() =>
            {
                if (cofdSaveFile.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    dbPath = cofdSaveFile.FileName;
                }
            });

            // A cancel or an invalid name returns an empty string, not the unchanged list.
            if (!this.ValidateDatabaseName(Path.GetFileName(dbPath)))
            {
                return string.Empty;
            }

            // The chosen path joins the list only if the file exists after OpenDatabase; otherwise
            // the list comes back unchanged.
            this.database.OpenDatabase(dbPath, true);
            if (File.Exists(dbPath))
            {
                allDbPaths = this.GetNewDbPaths(allDbPaths, dbPath);
            }

            return allDbPaths;
        }

        public string CopyDatabase(string sourceFilePath, string destPath, string name)
        {
            // Plain string concatenation, so destPath must already end with a directory separator.
            string destFilePath = destPath + name;

            if (File.Exists(destFilePath))
            {
                // An existing target is replaced by the name that FileHelper.GetNewFileName
                // returns.
                destFilePath = FileHelper.GetNewFileName(destFilePath);
            }

            string newPath = destFilePath;
            try
            {
                // File.Copy does not overwrite; any failure is logged and turned into an empty
                // return value.
                File.Copy(sourceFilePath, destFilePath);
            }
            catch (Exception e)
            {
                this.logger.Information(Strings.FileAlreadyExists, e.Message);
                newPath = string.Empty;
            }

            return newPath;
        }

        /// <summary>
        /// Check if a database path is set in the configuration
        /// </summary>
        private void CheckAppSettingsForDatabasePaths()
        {
            if (this.GetAllDatabasePathRecords().Length == 0)
            {
                string path = Path.GetFullPath(this.applicationDataFolder + Strings.DefaultDatabaseName);
                this.SaveDatabasePaths(path);
            }
        }

        /// <summary>
        /// Opens the database.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="isSystemStart">if set to <c>true</c> [is system start].</param>
        public void OpenDb(string databaseName, bool isSystemStart)
        {
            string databasePaths = this.GetAllDatabasePathRecords();
            // With no name given, the first stored path is used; with no stored paths, the default
            // database path is saved first and then opened.
            if (string.IsNullOrEmpty(databaseName))
            {
                if (databasePaths.Length > 0)
                {
                    databaseName = databasePaths.Split(',')[0];
                }
                else
                {
                    databaseName = Path.GetFullPath(this.applicationDataFolder + Strings.DefaultDatabaseName);
                    this.SaveDatabasePaths(databaseName);
                }
            }

            // System will open the last time open Db.
            // If class call is without databaseName, system will open default Db.
            this.database.OpenDatabase(databaseName, true);

            // Only at system start is the schema checked, and a rejected schema can switch to a
            // new numbered file and call back into this method.
            if (isSystemStart)
            {
                this.CheckLatestDatabase(databaseName, databasePaths);
            }
        }

        public bool ValidateDatabasePath(string path)
        {
            return this.ValidateRegex(path, Constants.DatabasePathRegex,
                Strings.InvalidPath_Title, Strings.Path_CannotContainInvalidChars);
        }

        public bool ValidateDatabaseName(string name)
        {
            return this.ValidateRegex(name, Constants.DatabaseNameRegex,
                Strings.InvalidFileName_Title, Strings.FileName_CannotContainInvalidChars);
        }

        private bool ValidateRegex(string text, string regexPattern, string infoTitle, string infoMessage)
        {
            // Blank text is rejected silently, with no message box.
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            try
            {
                // The one-second match timeout bounds the work per call; a timeout is logged as an
                // error and treated as invalid.
                var regex = new Regex(regexPattern, RegexOptions.Compiled, TimeSpan.FromSeconds(1));
                if (!regex.IsMatch(text))
                {
                    // Dispatcher.Invoke waits until the user closes the message box before false
                    // is returned.
                    Application.Current.Dispatcher.Invoke(() => { MessageBox.Show(infoMessage, infoTitle); });
                    return false;
                }

                return true;
            }
            catch (RegexMatchTimeoutException e)
            {
                this.logger.Error(Strings.DatabaseNameAndDatabasePathLongerThanOneSecond, e.Message);
                return false;
            }
        }

        private void CheckLatestDatabase(string dataName, string dbPaths)
        {
            if (this.ValidateSchema(dataName))
            {
                return;
            }

            if (this.dbLockRetry)
            {
                return;
            }

            int pathCount = 0;
            string useDataName = dataName;
            // Searches right to left, so the last bracketed number in the file name is the one used as
            // the start counter.
            var match = Regex.Match(Path.GetFileName(dataName), Constants.NumberOnlyRegex, RegexOptions.RightToLeft);
            if (match.Success)
            {
                try
                {
                    // The bracket characters are stripped before parsing; text that still does not
                    // parse is logged, and the counter stays 0.
                    pathCount = int.Parse(match.Value.Replace(Strings.LeftBracket, string.Empty)
                        .Replace(Strings.RightBracket, string.Empty));
                }
                catch (FormatException)
                {
                    this.logger.Debug(Strings.DontHaveNumberBetweenBrackets);
                }
            }
            else
            {
                // A name without a bracketed number gets one: the extension is dropped and a
                // bracketed 0 plus the SQLite extension is appended.
                useDataName = Path.ChangeExtension(dataName, null) +
                    Strings.LeftBracket + pathCount.ToString() + Strings.RightBracketSqliteExtension;
            }

            // Counts up to the first free number: starting at 2 with files numbered 2 and 3
            // present, the loop stops at 4.
            while (File.Exists(ReplaceNumberInFileName(useDataName, pathCount)))
            {
                pathCount++;
            }

            // Set before the recursive OpenDb so that, if the new file is also rejected, the
            // nested call returns at once.
            this.dbLockRetry = true;
            string newPath = ReplaceNumberInFileName(useDataName, pathCount);

            string dataPaths = this.GetNewDbPaths(dbPaths, newPath);
            // Written straight into the setting and saved without SaveDatabasePaths, so no lock
            // file is checked or moved for the new first path.
            this.configuration.AppSettings.Settings[ArcAirConfiguration.KeyDatabasePaths].Value = dataPaths;
            ConfigurationFileHelper.Instance.SaveConfiguration();

            this.OpenDb(newPath, true);
        }

        private static string ReplaceNumberInFileName(string path, int number)
        {
            // Regex.Replace swaps every match of the bracketed-number pattern in the file name
            // only; a null directory becomes empty, so Path.Combine keeps just the file name.
            return Path.Combine(Path.GetDirectoryName(path) ?? string.Empty,
                Regex.Replace(Path.GetFileName(path), Constants.NumberInBracketsRegex,
                    Strings.LeftBracket + number.ToString() + Strings.RightBracket));
        }

        /// <summary>
        /// Validates the schema of the database.
        /// </summary>
        /// <param name="dataName">Name of the data.</param>
        /// <returns></returns>
        public bool ValidateSchema(string dataName)
        {
            // An empty name is rejected without reaching the database layer.
            return !string.IsNullOrEmpty(dataName) && this.database.ValidateSchema(dataName);
        }

        /// <summary>
        /// Gets the database path records.
        /// </summary>
        /// <returns>Database path records.</returns>
        public string GetAllDatabasePathRecords()
        {
            KeyValueConfigurationElement dbPath =
                this.configuration.AppSettings.Settings[ArcAirConfiguration.KeyDatabasePaths];

            if (dbPath == null)
            {
                return string.Empty;
            }

            // Blank entries, such as those left by DeleteDatabasePath, are dropped, so ",a,,b"
            // becomes "a,b"; entries themselves are not trimmed.
            string[] dbPaths = dbPath.Value.Split(',').Where(path => !string.IsNullOrWhiteSpace(path)).ToArray();
            return string.Join(",", dbPaths);
        }

        private Configuration GetConfigurationFile()
        {
            string configFilePath = this.applicationDataFolder + Strings.AppConfigFile;
            this.logger.Debug(Strings.AppSettingFileLocation, configFilePath);
            return ConfigurationFileHelper.Instance.GetConfiguration(configFilePath);
        }

        /// <summary>
        /// Moves newDbPath to the front, removing its first exact, case-sensitive match, and keeps
        /// at most five entries: "a,b,c" with "b" gives "b,a,c", and "a,b,c,d,e" with "f" gives
        /// "f,a,b,c,d".
        /// </summary>
        private string GetNewDbPaths(string oldDbPaths, string newDbPath)
        {
            if (oldDbPaths.Length == 0)
            {
                oldDbPaths = newDbPath;
            }
            else
            {
                var dbPaths = oldDbPaths.Split(',').ToList();
                var index = dbPaths.IndexOf(newDbPath);

                // Remove it from middle of list.
                if (index >= 0)
                {
                    dbPaths.RemoveAt(index);
                    oldDbPaths = string.Join(",", dbPaths);

                    // The list held only newDbPath, so it stands alone without a trailing comma.
                    if (oldDbPaths.Length == 0)
                    {
                        oldDbPaths = newDbPath;
                    }
                    else
                    {
                        oldDbPaths = newDbPath + "," + oldDbPaths;
                    }
                }
                else
                {
                    oldDbPaths = newDbPath + "," + oldDbPaths;
                }
            }

            var dbPathsList = oldDbPaths.Split(',').ToList();
            if (dbPathsList.Count > 5)
            {
                dbPathsList.RemoveRange(5, dbPathsList.Count - 5);
                oldDbPaths = string.Join(",", dbPathsList);
            }

            return oldDbPaths;
        }

        /// <summary>
        /// Deletes the database path.
        /// </summary>
        /// <param name="databasePath">The database path.</param>
        public void DeleteDatabasePath(string databasePath)
        {
            // Forces the SQLite extension so the text matches the stored entry.
            databasePath = Path.ChangeExtension(databasePath, Strings.Sqlite);
            var databasePaths = this.GetAllDatabasePathRecords();
            if (databasePaths.Length > 0)
            {
                // string.Replace removes every occurrence of the text and leaves an empty slot, so
                // "a,b,c" without "b" becomes "a,,c", which GetAllDatabasePathRecords later skips.
                databasePaths = databasePaths.Replace(databasePath, string.Empty);
                // Saving goes through the lock check: removing the first entry moves the lock to
                // the next path, and this throws DatabaseLockException if that path is locked.
                this.SaveDatabasePaths(databasePaths);
            }
        }

        public string GetCurrentLockFilePath()
        {
            if (this.configuration.AppSettings.Settings[ArcAirConfiguration.KeyDatabasePaths] != null)
            {
                // Uses the raw stored value; leading blank entries are skipped by
                // ReplaceExtensionOfFirstPath.
                return this.ReplaceExtensionOfFirstPath(
                    this.configuration.AppSettings.Settings[ArcAirConfiguration.KeyDatabasePaths].Value);
            }

            return string.Empty;
        }

        public string GetCommonLockFilePath()
        {
            // A fixed lock file in the app-data folder, independent of which database is open.
            return Path.GetFullPath(this.applicationDataFolder + Strings.DefaultLockFileName);
        }

        private string ReplaceExtensionOfFirstPath(string paths)
        {
            // Takes the first non-blank entry and switches its extension to the lock extension; an
            // all-blank list gives an empty string, which ChangeExtension returns unchanged.
            return Path.ChangeExtension(
                paths.Split(',').FirstOrDefault(path => !string.IsNullOrWhiteSpace(path)) ?? string.Empty,
                Strings.LockFileDatabaseExtension);
        }
    }
}
