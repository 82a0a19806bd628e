namespace Arc.Communication.Common.Enums
{
    /// <summary>
    /// Connected ArcWi Type
    /// </summary>
    public enum EArcWiType
    {
        /// <summary>
        /// Arc Wi type cannot be determined
        /// </summary>
        eArcWiType_unknown,
        
        /// <summary>
        /// SZ1 Single Generic
        /// </summary>
        eArcWiType_SZ1G,

        /// <summary>
        /// SZ1 Dualm Generic
        /// </summary>
        eArcWiType_SZ2G,

        /// <summary>
        /// BT1 Single Generic
        /// </summary>
        eArcWiType_BT1G,

        /// <summary>
        /// BT2 Dual Generic
        /// </summary>
        eArcWiType_BT2G,

        /// <summary>
        /// Ask the ZigbeeDongle to perform auto detection
        /// </summary>
        eArcWiType_autoDetection
    }
}
