/*
 * Rejects the upgrade when the firmware file's minimum required version is above the sensor's
 * current firmware version, returning 63 then and 0 otherwise.
 */
using Arc.Common.Interfaces;
using Arc.Communication.Common.Fw;

namespace Arc.Communication.Uwp.Fw.Validation;

public class FwUpgradeAllowedRule : ValidationRuleBase
{
    private readonly string _sensorCurrentFwVersion;

    public FwUpgradeAllowedRule(IFileHandler fileHandler, string sensorCurrentFwVersion, ILoggingFactory loggingFactory) : base("FwUpgradeAllowedRule",
        fileHandler, loggingFactory)
    {
        Logger = LoggingFactory.GetLoggingAdapter(GetType());
        _sensorCurrentFwVersion = sensorCurrentFwVersion;
    }

    protected override int OnExecute()
    {
        Logger.Debug("FwFileVersion=" + FileHandler.FwFileVersion);
        Logger.Debug("FwFileMinVersion=" + FileHandler.FwMinVersion);
        Logger.Debug("SensorFwVersion=" + _sensorCurrentFwVersion);

        // Compares only the integers in characters seven and eight: a file minimum of "xxxxxx04"
        // with a sensor "xxxxxx03" gives 4 > 3 and fails, while an equal pair passes.
        if(int.Parse(FileHandler.FwMinVersion.Substring(6, 2)) > int.Parse(_sensorCurrentFwVersion.Substring(6, 2)))
        {
            Logger.Error("Current sensor FW version is too low for the FW upgrade");
            return 63;
        }

        return 0;
    }
}
