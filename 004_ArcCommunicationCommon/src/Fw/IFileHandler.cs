using System.Collections.Generic;

namespace Arc.Communication.Common.Fw
{
    /// <summary>
    /// Loads a firmware file and exposes its version limits, so an update can be checked before
    /// bytes are sent.
    /// </summary>
    public interface IFileHandler
    {
        /// <summary>
        /// The version strings have no parsing or comparison rules defined here.
        /// </summary>
        string FwFileVersion { get; }
        string FwMinVersion { get; }
        string FwMaxVersion { get; }
        string BootLoaderVersion { get; }

        /// <summary>
        /// Prepares the firmware file to be updated into the sensor
        /// </summary>
        /// <param name="fwFile">Path to firmware file</param>
        /// <returns></returns>
        bool OpenFile(string fwFile);

        /// <summary>
        /// Reads firmware file content into a list of bytes
        /// </summary>
        /// <param name="fwBank"></param>
        /// <param name="pDataArray"></param>
        /// <returns></returns>
        bool FileReadHexBt(uint fwBank, List<byte> pDataArray);
    }
}
