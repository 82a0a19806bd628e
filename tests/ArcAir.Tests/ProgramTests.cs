/*
 * Exercises three start-up pieces without a window. ChecksumCalculator runs over a temporary
 * folder tree, CefLogging writes a page warning into the ArcAir log files, and
 * ConfigurationHandler persists the communication configuration into the test host's exe
 * configuration file. Each test gets its own temporary folder, which Dispose removes. The
 * configuration test restores the file byte for byte and refreshes appSettings, so later tests in
 * the Global collection read the original values.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using ArcAir.Common;
using ArcAir.Logging;
using Xunit;

namespace ArcAir.Tests
{
    /// <summary>
    /// What App and MainWindow join that runs without WPF: the start-up checksum and the page's logging service.
    /// </summary>
    [Collection("Global")]
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test has its own uniquely named
        /// folder.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ArcAirBin" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        [Fact]
        public void FolderChecksumChangesWhenAFileChanges()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.dll"), "a");
            File.WriteAllText(Path.Combine(folder, "sub", "b.dll"), "b");
            var checksum = ChecksumCalculator.CalculateFolderChecksum(folder);

            // 64 uppercase hex digits, that is a 32-byte digest.
            Assert.Matches("^[0-9A-F]{64}$", checksum);
            Assert.Equal(checksum, ChecksumCalculator.CalculateFolderChecksum(folder));
            // Changing only the file inside the subfolder must change the result, which shows that
            // subfolders are included.
            File.WriteAllText(Path.Combine(folder, "sub", "b.dll"), "c");
            Assert.NotEqual(checksum, ChecksumCalculator.CalculateFolderChecksum(folder));
            // App treats a missing Bin folder like a wrong checksum.
            Assert.Throws<DirectoryNotFoundException>(() => ChecksumCalculator.CalculateFolderChecksum(Path.Combine(folder, "Bin")));
        }

        [Fact]
        public void PageLogLineIsWrittenWithItsSourceAndMethod()
        {
            var message = "Login failed " + Guid.NewGuid().ToString("N");
            new CefLogging().Warning(message, "LoginPage", "onSubmit");

            var logDirectory = ConfigurationManager.AppSettings["LOG_DIRECTORY"];
            // If LOG_DIRECTORY is missing or empty, the working directory is searched instead;
            // every matching file is read.
            var lines = Directory.GetFiles(string.IsNullOrEmpty(logDirectory) ? "." : logDirectory, "ArcAir*.txt")
                .SelectMany(ReadShared).Where(l => l.Contains(message)).ToList();
            // The Guid makes the message unique, so exactly one line across all the files can hold
            // it.
            var line = Assert.Single(lines);
            Assert.Contains("[WRN] Host:LoginPage onSubmit " + message, line);
        }

        [Fact]
        public void SavedCommunicationConfigurationIsReadAtTheNextStart()
        {
            var file = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;
            // The file is saved before the change so that finally can put it back even if an
            // assertion fails.
            var original = File.ReadAllBytes(file);
            try
            {
                // Setting the property saves it; a second, newly built handler reading back the
                // same value shows that the value survives into a fresh read.
                new ConfigurationHandler(LoggingFactory.Instance).GetAppConfiguration().CommunicationConfiguration = CommunicationConfiguration.Uwp;
                Assert.Equal(CommunicationConfiguration.Uwp, new ConfigurationHandler(LoggingFactory.Instance).GetAppConfiguration().CommunicationConfiguration);
            }
            finally
            {
                File.WriteAllBytes(file, original);
                // ConfigurationManager caches sections; without this refresh, later reads would
                // still see the Uwp value.
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        private static string[] ReadShared(string path)
        {
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd().Split('\n');
        }
    }
}
