/*
 * Checks string lengths and then five-character prefixes of the firmware file version, the given
 * file name and the sensor firmware version. It returns 63 at the first failed check and 0 when
 * all pass.
 */
using Arc.Common.Interfaces;
using Arc.Communication.Common.Fw;

namespace Arc.Communication.Uwp.Fw.Validation;

public class FwVersionBasicChecksRule : ValidationRuleBase
{
    private readonly string _fwFileName;
    private readonly string _sensorCurrentFwVersion;

    public FwVersionBasicChecksRule(IFileHandler fileHandler, string fwFileName, string sensorCurrentFwVersion, ILoggingFactory loggingFactory) : base(
        "FwVersionBasicChecksRule",
        fileHandler, loggingFactory)
    {
        Logger = LoggingFactory.GetLoggingAdapter(GetType());
        _fwFileName = fwFileName;
        _sensorCurrentFwVersion = sensorCurrentFwVersion;
    }

    protected override int OnExecute()
    {
        Logger.Debug("Input FW File 4 Char = " + _fwFileName);
        Logger.Debug("FwFileVersion=" + FileHandler.FwFileVersion);
        Logger.Debug("FwFileMinVersion=" + FileHandler.FwMinVersion);
        Logger.Debug("FwFileMaxVersion=" + FileHandler.FwMaxVersion);
        Logger.Debug("SensorFwVersion=" + _sensorCurrentFwVersion);

        // Lengths are checked before any Substring call, since Substring throws when the string is
        // shorter than the requested range; the minimum and maximum versions are only
        // length-checked here.
        if(FileHandler.FwFileVersion.Length < 5 || _fwFileName.Length < 5 || _sensorCurrentFwVersion.Length < 8 || FileHandler.FwMinVersion.Length < 8 ||
            FileHandler.FwMaxVersion.Length < 8)
        {
            Logger.Error("Version string is too short or file is corrupted");
            return 63;
        }

        // Check if the FW version of the FW file match the FW file name
        if(FileHandler.FwFileVersion.Substring(0, 5) != _fwFileName.Substring(0, 5))
        {
            Logger.Error("FW file version mismatched");
            return 63;
        }

        // Check if the FW version of the FW file matches the current sensor FW
        if(FileHandler.FwFileVersion.Substring(0, 5) != _sensorCurrentFwVersion.Substring(0, 5))
        {
            // Both prefix checks must pass: file version "1.2.3x" with file name "1.2.3_fw" passes
            // the first, then fails here if the sensor reports "1.2.4...".
            Logger.Error("FW version of the FW file and the sensor/sensor version mismatched");
            return 63;
        }

        return 0;
    }
}
