namespace Arc.Common.Licensing
{
    public static class LicensingManager
    {
        /// <summary>
        /// The advanced version needs a licence; none is held or checked here, so the answer is no.
        /// </summary>
        public static bool IsAdvancedVersion()
        {
            return false;
        }
    }
}
