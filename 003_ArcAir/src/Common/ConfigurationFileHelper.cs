using System;
using System.Configuration;
using System.IO;

namespace ArcAir.Common
{
    /// <summary>
    /// Opens a settings file of the working folder and saves the one opened last. Opening the same
    /// file again gives the same instance, so every holder sees and saves the same settings.
    /// </summary>
    public class ConfigurationFileHelper
    {
        // A settings file opened for the first time starts as an installed one: with the factory value of
        // the key that ResetFactorySettings sets.
        private const string NewSettingsFile = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n" +
            "    <add key=\"ElectronicReportSigningEnabled\" value=\"True\" />\n  </appSettings>\n</configuration>\n";

        private static readonly Lazy<ConfigurationFileHelper> instance =
            new Lazy<ConfigurationFileHelper>(() => new ConfigurationFileHelper());

        private readonly object syncRoot = new object();
        private Configuration configuration;

        public static ConfigurationFileHelper Instance => instance.Value;

        public Configuration GetConfiguration(string path)
        {
            lock (syncRoot)
            {
                string fullPath = Path.GetFullPath(path);
                if (configuration == null || !string.Equals(configuration.FilePath, fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    if (!File.Exists(fullPath))
                    {
                        File.WriteAllText(fullPath, NewSettingsFile);
                    }

                    var map = new ExeConfigurationFileMap { ExeConfigFilename = fullPath };
                    configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }

                return configuration;
            }
        }

        public void SaveConfiguration()
        {
            lock (syncRoot)
            {
                configuration?.Save(ConfigurationSaveMode.Modified);
            }
        }
    }
}
