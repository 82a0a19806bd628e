namespace ArcAir.BusinessLogic.Reports
{
    using System.Collections.Generic;
    using System.Linq;
    using Quasavel.GMP.ARCLink.ArcFileHandler;

    /// <summary>
    /// Turns a sensor status word into report text: "OK" when no bit is set, else the word in hex
    /// (the sensor's list of bit meanings is not in the repo).
    /// </summary>
    public static class SensorStatusConverter
    {
        public static string GetSensorStatusBy(uint statusWord)
        {
            return statusWord == 0 ? "OK" : "0x" + statusWord.ToString("X8");
        }

        /// <summary>The status word at startIndex of the register; "---" when it is missing.</summary>
        public static string GetSensorStatusBy(List<ValidationData> content, int register, int startIndex)
        {
            var data = content.Find(item => item.Register == register);
            if (data.value == null)
            {
                return ReportHelper.MissingRegisterDisplay;
            }

            return GetSensorStatusBy(ReportHelper.GetInteger(data.value.Skip(startIndex).Take(4).ToArray()));
        }
    }
}
