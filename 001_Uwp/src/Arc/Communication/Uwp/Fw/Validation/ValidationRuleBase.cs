/*
 * Holds the name, file handler and logging factory every validation rule shares; Execute just
 * calls the overridable OnExecute, so each rule overrides only that method and returns its int
 * result.
 */
using Arc.Common.Interfaces;
using Arc.Communication.Common.Fw;

namespace Arc.Communication.Uwp.Fw.Validation;

public class ValidationRuleBase : IValidationRule
{
    private readonly string _name;

    private readonly ILoggingFactory _loggingFactory;

    private readonly IFileHandler _fileHandler;

    /// <summary>
    /// Stays null unless a derived class assigns Logger, as each rule here does in its constructor.
    /// </summary>
    private ILoggingAdapter _logger;

    public ValidationRuleBase(string name, IFileHandler fileHandler, ILoggingFactory loggingFactory)
    {
        _name = name;
        _fileHandler = fileHandler;
        _loggingFactory = loggingFactory;
    }

    public string Name
    {
        get { return _name; }
    }

    protected ILoggingFactory LoggingFactory
    {
        get { return _loggingFactory; }
    }

    protected IFileHandler FileHandler
    {
        get { return _fileHandler; }
    }

    protected ILoggingAdapter Logger
    {
        get { return _logger; }
        set { _logger = value; }
    }

    public int Execute()
    {
        return OnExecute();
    }

    protected virtual int OnExecute()
    {
        return 0;
    }
}
