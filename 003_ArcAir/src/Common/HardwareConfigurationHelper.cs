using System.Configuration;

namespace ArcAir.Common
{
    /// <summary>
    /// Whether the window may render with the graphics hardware (appSetting HW_ACCELERATION_ENABLED).
    /// </summary>
    public static class HardwareConfigurationHelper
    {
        private const string KeyHwAcceleration = "HW_ACCELERATION_ENABLED";

        /// <summary>
        /// A missing or unreadable value means true, WPF's normal rendering.
        /// </summary>
        public static bool GetHwAccelerationFlag()
        {
            return !bool.TryParse(ConfigurationManager.AppSettings[KeyHwAcceleration], out bool enabled) || enabled;
        }
    }
}
