using System;
using System.IO;
using Xunit;

namespace ArcAir.Tests
{
    // The tests of the collection write the machine's working-folder settings file (database paths, the factory
    // reset); it is put back as they found it.
    [CollectionDefinition("Global")]
    public class WorkingFolderSettings : ICollectionFixture<WorkingFolderSettings>, IDisposable
    {
        internal static readonly string SettingsFile =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlrivelWorkingDirectory", "ArcAir.exe.config");

        private readonly byte[] found = File.Exists(SettingsFile) ? File.ReadAllBytes(SettingsFile) : null;

        public void Dispose()
        {
            if (found == null)
            {
                File.Delete(SettingsFile);
            }
            else
            {
                File.WriteAllBytes(SettingsFile, found);
            }
        }
    }
}
