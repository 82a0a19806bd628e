namespace Arc.Communication.Common.Inputs
{
    /// <summary>
    /// Direction of a recorded register access.
    /// </summary>
    public enum RecordDataType
    {
        Read,
        Write
    }
}
