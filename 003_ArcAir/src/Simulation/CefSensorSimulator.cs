/*
 * Keeps JSON arrays in files under a configured directory, and reads those files back. The record
 * methods first check the path. They then make sure the file exists, seeding it with an empty
 * array. Next they parse the whole file, append the new objects and rewrite it. The read methods
 * return the raw file text, or an empty string when the path is outside the directory or the file
 * is missing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.IO;
using System.Text;
using System.Threading;
using IO = System.IO;

namespace ArcAir.Simulation
{
    public class CefSensorSimulator
    {
        #region Attributes
        /// <summary>
        /// Set once from the configuration. Every file path joins it to a name with a backslash:
        /// "C:\data" and "ads.json" give "C:\data\ads.json".
        /// </summary>
        public readonly String DirectoryName;
        #endregion
        public CefSensorSimulator(IConfiguration config)
        {
            DirectoryName = config.Directory;
        }
        public void RecordAdvertiserData(string advertiserString, string advertiserFilename)
        {
            var fileName = DirectoryName + "\\" + advertiserFilename;
            // The path check comes first and short-circuits, so nothing is created for a name that
            // resolves outside DirectoryName.
            if (IsInsideDirectory(fileName) && EnsureFileExists(fileName))
            {
                // If the existing content is not a JSON array, this throws, and nothing here
                // catches it.
                var json = JArray.Parse(File.ReadAllText(fileName));

                JArray parsedAdvertiserList = JArray.Parse(advertiserString);

                // Each element must be a JSON object, or the cast in the loop throws.
                foreach (JObject item in parsedAdvertiserList)
                {
                    json.Add(item);
                }

                // File.CreateText truncates the file, so the whole merged array is written again.
                using (StreamWriter file = File.CreateText(fileName))
                using (JsonTextWriter writer = new JsonTextWriter(file))
                {
                    json.WriteTo(writer);
                }

            }
        }

        public void RecordData(string recordString)
        {
            // Only pmc1Name is used, to choose the file: pmc1Name "S1" writes to
            // DirectoryName\S1.json.
            Record record = JsonConvert.DeserializeObject<Record>(recordString);

            var fileName = DirectoryName + "\\" + record.pmc1Name + ".json";
            if (IsInsideDirectory(fileName) && EnsureFileExists(fileName))
            {
                var json = JArray.Parse(File.ReadAllText(fileName));

                // The string is parsed again, so every property of the record is stored, not only
                // the two Record properties.
                JObject res = JObject.Parse(recordString);

                json.Add(res);

                using (StreamWriter file = File.CreateText(fileName))
                using (JsonTextWriter writer = new JsonTextWriter(file))
                {
                    json.WriteTo(writer);
                }
            }
        }

        public string ReadAdvertiserData(string advertiserFilename)
        {
            var fileName = DirectoryName + "\\" + advertiserFilename;

            // Reading never creates a file. A missing file gives String.Empty.
            if (IsInsideDirectory(fileName) && System.IO.File.Exists(fileName))
            {
                return File.ReadAllText(fileName);
            }
            return String.Empty;
        }

        public string ReadRecordedData(string jsonFilename)
        {

            // The ".json" appended here matches the name RecordData builds from pmc1Name.
            var fileName = DirectoryName + "\\" + jsonFilename + ".json";

            if (IsInsideDirectory(fileName) && System.IO.File.Exists(fileName))
            {
                return File.ReadAllText(fileName);
            }
            return String.Empty;
        }

        protected bool EnsureFileExists(String filename)
        {
            try
            {
                if (!Directory.Exists(DirectoryName))
                {
                    Directory.CreateDirectory(DirectoryName);
                }

                if (!File.Exists(filename))
                {
                    // Create a file to write to.
                    using (FileStream fs = File.Create(filename))
                    {
                        // Seeds a new file with an empty JSON array, so a later JArray.Parse
                        // succeeds.
                        Byte[] content = new UTF8Encoding(true).GetBytes("[]");
                        fs.Write(content, 0, content.Length);
                    }

                }
                // Any exception is logged and turned into false, so the caller skips the write.
                return File.Exists(filename);
            }
            catch (Exception e)
            {
                Console.WriteLine("The process failed: {0}", e.ToString());
                LazyAnotarLogger.Value.ForContext("MethodName", "Boolean EnsureFileExists(String)").ForContext("LineNumber", 110).Error("The process failed: {0}", new object[1] { e.ToString() });
                return false;
            }
        }
        private bool IsInsideDirectory(string fileName)
        {
            try
            {
                // The trailing backslash stops "C:\data2\x" from matching "C:\data". The length
                // check rejects the directory itself. GetFullPath resolves "..", so "..\x" falls
                // outside and fails.
                var baseDir = Path.GetFullPath(DirectoryName + "\\");
                var fullPath = Path.GetFullPath(fileName);
                return fullPath.Length > baseDir.Length
                    && fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any path resolution error counts as outside the directory.
                return false;
            }
        }
        /// <summary>
        /// With PublicationOnly, racing first calls may each build a logger, but only one value is
        /// kept.
        /// </summary>
        private static Lazy<ILogger> LazyAnotarLogger = new Lazy<ILogger>(Log.ForContext<CefSensorSimulator>, LazyThreadSafetyMode.PublicationOnly);
    }

    class Record
    {
        public String pmc1Name { get; set; }
        public string singleUseIdentification { get; set; }
    }

    /// <summary>
    /// Supplies the directory the simulator reads in its constructor.
    /// </summary>
    public class Configuration : IConfiguration
    {
        #region Attributes
        public string Directory { get; set; }
        #endregion
    }

}
