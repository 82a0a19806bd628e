using System;
using System.Collections.Generic;
using System.IO;
using Arc.Communication.Common.Fw;

namespace Arc.Communication.Uwp.Fw
{
    /// <summary>
    /// Reads a sensor firmware file: a text file of "name=value" lines. FwFileVersion, FwMinVersion,
    /// FwMaxVersion and BootLoaderVersion carry the versions; "Bank&lt;n&gt;" carries the image of
    /// bank n as hex digits, and several lines of one bank are joined in order. Blank lines are
    /// skipped. A version the file does not give reads as an empty string.
    /// </summary>
    public class FwFileHandler : IFileHandler
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly Dictionary<uint, List<byte>> _banks = new Dictionary<uint, List<byte>>();

        public string FwFileVersion => Value("FwFileVersion");
        public string FwMinVersion => Value("FwMinVersion");
        public string FwMaxVersion => Value("FwMaxVersion");
        public string BootLoaderVersion => Value("BootLoaderVersion");

        /// <summary>
        /// False when the file cannot be read, a line has no '=', or a bank is not hex digits.
        /// </summary>
        public bool OpenFile(string fwFile)
        {
            _values.Clear();
            _banks.Clear();
            try
            {
                foreach (string line in File.ReadAllLines(fwFile))
                {
                    if (line.Trim().Length == 0)
                        continue;
                    int separator = line.IndexOf('=');
                    if (separator < 0)
                        return false;
                    string name = line.Substring(0, separator).Trim();
                    string value = line.Substring(separator + 1).Trim();
                    if (name.StartsWith("Bank") && uint.TryParse(name.Substring(4), out uint bank))
                    {
                        if (!_banks.ContainsKey(bank))
                            _banks.Add(bank, new List<byte>());
                        _banks[bank].AddRange(Convert.FromHexString(value));
                    }
                    else
                    {
                        _values[name] = value;
                    }
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Appends the image of the bank with this number; false when the file has no such bank.
        /// </summary>
        public bool FileReadHexBt(uint fwBank, List<byte> pDataArray)
        {
            if (!_banks.TryGetValue(fwBank, out List<byte> image))
                return false;
            pDataArray.AddRange(image);
            return true;
        }

        private string Value(string name)
        {
            return _values.TryGetValue(name, out string value) ? value : string.Empty;
        }
    }
}
