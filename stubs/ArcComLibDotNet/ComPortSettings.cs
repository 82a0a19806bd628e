// Stand-in for the native device library ArcComLibDotNet (not available): the serial settings of a COM port.
namespace ArcComLibDotNet
{
    public class ComPortSettings
    {
        public enum EBaudRate { BR9600, BR19200, BR38400, BR57600, BR115200 }

        public enum EParity { None, Odd, Even }

        public enum EStopBit { One, Two }

        public EBaudRate baudRate;
        public EParity parity;
        public EStopBit stopBits;
    }
}
