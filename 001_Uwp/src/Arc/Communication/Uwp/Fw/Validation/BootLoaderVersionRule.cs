/*
 * Checks that a firmware file's boot loader version matches the one the sensor reports, comparing
 * only the first eight characters and returning 0 on a match or 63 otherwise.
 */
using Arc.Common.Interfaces;
using Arc.Communication.Common.Fw;

namespace Arc.Communication.Uwp.Fw.Validation;

public class BootLoaderVersionRule : ValidationRuleBase
{
    private readonly string _sensorCurrentBootLoaderVersion;

    public BootLoaderVersionRule(IFileHandler fileHandler, string sensorCurrentBootLoaderVersion, ILoggingFactory loggingFactory) : base("BootLoaderVersionRule",
        fileHandler, loggingFactory)
    {
        // The base class leaves Logger unset, so each rule assigns it here before OnExecute logs
        // through it.
        Logger = LoggingFactory.GetLoggingAdapter(GetType());
        _sensorCurrentBootLoaderVersion = sensorCurrentBootLoaderVersion;
    }

    protected override int OnExecute()
    {
        Logger.Debug("FwFileBootLoaderVersion=" + FileHandler.BootLoaderVersion);
        Logger.Debug("SensorBootLoaderVersion=" + _sensorCurrentBootLoaderVersion);

        if(FileHandler.BootLoaderVersion.Length < 8 || _sensorCurrentBootLoaderVersion.Length < 8)
        {
            Logger.Error("Version string is too short");
            return 63;
        }

        // Characters past the eighth are ignored, so "12345678A" and "12345678B" pass.
        if(FileHandler.BootLoaderVersion.Substring(0, 8) != _sensorCurrentBootLoaderVersion.Substring(0, 8))
        {
            Logger.Error("BootLoader version mismatched");
            return 63;
        }

        return 0;
    }
}
