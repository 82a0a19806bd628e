using ArcAir.Resources;

namespace ArcAir.Common
{
    /// <summary>
    /// Texts the window shows itself, by the page's key names (e.g. "accraError"), from the Strings resources
    /// of the current UI culture.
    /// </summary>
    public static class LocalizationResourceAccessor
    {
        /// <summary>
        /// An unknown key is shown as it is.
        /// </summary>
        public static string GetStringResource(string key)
        {
            return Strings.ResourceManager.GetString(key, Strings.Culture) ?? key;
        }
    }
}
