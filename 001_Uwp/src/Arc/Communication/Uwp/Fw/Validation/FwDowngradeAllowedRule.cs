/*
 * Rejects a firmware file whose maximum allowed version is below the sensor's current firmware
 * version, returning 63 in that case and 0 otherwise.
 */
using Arc.Common.Interfaces;
using Arc.Communication.Common.Fw;

namespace Arc.Communication.Uwp.Fw.Validation;

public class FwDowngradeAllowedRule : ValidationRuleBase
{
    private readonly string _sensorCurrentFwVersion;

    public FwDowngradeAllowedRule(IFileHandler fileHandler, string sensorCurrentFwVersion, ILoggingFactory loggingFactory) : base("FwDowngradeAllowedRule",
        fileHandler, loggingFactory)
    {
        Logger = LoggingFactory.GetLoggingAdapter(GetType());
        _sensorCurrentFwVersion = sensorCurrentFwVersion;
    }

    protected override int OnExecute()
    {
        Logger.Debug("FwFileVersion=" + FileHandler.FwFileVersion);
        Logger.Debug("FwFileMaxVersion=" + FileHandler.FwMaxVersion);
        Logger.Debug("SensorFwVersion=" + _sensorCurrentFwVersion);

        // Only characters seven and eight are compared, as integers: a file maximum of "xxxxxx05"
        // against a sensor "xxxxxx07" gives 5 < 7 and fails, and non-numeric characters there make
        // int.Parse throw.
        if(int.Parse(FileHandler.FwMaxVersion.Substring(6, 2)) < int.Parse(_sensorCurrentFwVersion.Substring(6, 2)))
        {
            Logger.Error("FW version to upgrade is lower then the current sensor FW version");
            return 63;
        }

        return 0;
    }
}
