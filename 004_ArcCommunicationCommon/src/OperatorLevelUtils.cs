using Arc.Communication.Common.Enums;

namespace Arc.Communication.Common
{
    public static class OperatorLevelUtils
    {
        /// <summary>
        /// Operator levels 1 and 2 are the sensor's OP1 and OP2; any other level is not valid.
        /// </summary>
        public static int ConvertOpLevel(uint opLevel, out string opLevelText)
        {
            opLevelText = null;
            if (opLevel < 1 || opLevel > 2)
            {
                return (int)CommunicationExitStatus.eArcDev_notValidParameter;
            }
            opLevelText = "OP" + opLevel;
            return 0;
        }
    }
}
