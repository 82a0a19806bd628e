namespace Arc.Communication.Common
{
    /// <summary>
    /// A COM port as the operating system names it.
    /// </summary>
    public class ComPortProperties
    {
        public string FriendlyName { get; set; }

        public string ManufacturerName { get; set; }

        public string ProductName { get; set; }

        public uint ComPortNumber { get; set; }
    }
}
