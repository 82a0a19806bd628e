namespace ArcAir.Models
{
    /// <summary>
    /// The measured value a chart's y axis shows.
    /// </summary>
    public enum AxisType
    {
        PMC1,
        PMC6,
        COND
    }

    /// <summary>
    /// Serial-link settings the page stores; the same choices as the COM port settings of a scan.
    /// </summary>
    public enum Baudrate
    {
        Baudrate9600,
        Baudrate19200,
        Baudrate38400,
        Baudrate57600,
        Baudrate115200
    }

    public enum Parity
    {
        ParityNone,
        ParityOdd,
        ParityEven
    }

    public enum Stopbits
    {
        StopBitOne,
        StopBitTwo
    }
}
