namespace Arc.Communication.Common
{
    /// <summary>
    /// The ArcWi adapter's production data, read by field number instead of by register. Which registers
    /// are production data is not in the repo; as assumed here, none is, so every register is read by
    /// address.
    /// </summary>
    public static class ArcWiAdapterUtils
    {
        public static bool IsArcWiProductionDataRegister(uint regAddress)
        {
            return false;
        }

        public static uint GetArcWiProductionDataFieldNumber(uint regAddress, bool isArcWi3G)
        {
            return regAddress;
        }
    }
}
