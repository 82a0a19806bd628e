/*
 * Gathers named firmware-update validation rules and runs them until one fails. The constructor
 * only stores the file name, file handler, sensor versions and logging factory. RegisterRules
 * builds four rules from them and adds each through RegisterRule. It must be called before
 * RunRules, or RunRules has nothing to check.
 */
using System;
using System.Collections.Generic;
using Arc.Communication.Common.Fw;
using Arc.Communication.Uwp.Fw.Validation;
using Arc.Common.Interfaces;

internal sealed class FirmwareValidator
{
    /// <summary>
    /// Keyed by rule name; a second rule with the same name is rejected rather than replacing the
    /// first.
    /// </summary>
    private readonly Dictionary<string, IValidationRule> _rules = new Dictionary<string, IValidationRule>();
    private readonly IFileHandler _fileHandler;
    private readonly string _fwFileName;
    private readonly string _sensorBootLoaderVersion;
    private readonly ILoggingFactory _loggingFactory;
    private readonly string _sensorFwVersion;

    public FirmwareValidator(string fwFileName, IFileHandler fileHandler, string sensorBootLoaderVersion, string sensorFwVersion, ILoggingFactory loggingFactory)
    {
        _fwFileName = fwFileName;
        _fileHandler = fileHandler;
        _sensorBootLoaderVersion = sensorBootLoaderVersion;
        _sensorFwVersion = sensorFwVersion;
        _loggingFactory = loggingFactory;
    }
    public void RegisterRules()
    {
        IValidationRule rule = new BootLoaderVersionRule(_fileHandler, _sensorBootLoaderVersion, _loggingFactory);
        RegisterRule(rule);
        rule = new FwVersionBasicChecksRule(_fileHandler, _fwFileName, _sensorFwVersion, _loggingFactory);
        RegisterRule(rule);
        rule = new FwUpgradeAllowedRule(_fileHandler, _sensorFwVersion, _loggingFactory);
        RegisterRule(rule);
        rule = new FwDowngradeAllowedRule(_fileHandler, _sensorFwVersion, _loggingFactory);
        RegisterRule(rule);
    }
    public void RegisterRule(IValidationRule rule)
    {
        if (rule == null)
        {
            throw new ArgumentNullException("rule");
        }

        // The name is the dictionary key, so a null or empty name is refused with the same
        // exception type as a null rule.
        if (string.IsNullOrEmpty(rule.Name))
        {
            throw new ArgumentNullException("rule.Name");
        }

        if (_rules.ContainsKey(rule.Name))
        {
            throw new InvalidOperationException("There is already a Rule with the same name: " + rule.Name + StringLookup.dy(1753147306));
        }

        _rules.Add(rule.Name, rule);
    }

    /// <summary>
    /// Runs FW Update validation Checks
    /// </summary>
    /// <returns>Returns 0 if all check are success</returns>
    public int RunRules()
    {
        // Stays 0 when no rules are registered, so an empty validator reports success.
        int result = 0;
        foreach (KeyValuePair<string, IValidationRule> rulePair in _rules)
        {
            result = rulePair.Value.Execute();

            // Stops at the first non-zero result and returns that code, so the remaining rules are
            // not executed.
            if (result != 0)
            {
                break;
            }
        }

        return result;
    }
}
