namespace Arc.Communication.Common
{
    /// <summary>
    /// The operator levels a sensor can be set to (OP1, OP2).
    /// </summary>
    public enum OperatorLevel
    {
        Operator1 = 1,
        Operator2 = 2
    }
}
