// Stand-in for the maker's ARC file handler type ValidationData (Quasavel.GMP.ARCLink.ArcFileHandler):
// one register of a report's data. A struct, because the reports code tests List.Find(...).value == null
// for a missing register (Find then returns default). Only the members ArcAir uses.
namespace Quasavel.GMP.ARCLink.ArcFileHandler
{
    public struct ValidationData
    {
        /// <summary>Register address.</summary>
        public int register;

        /// <summary>Sub-validation number.</summary>
        public int Sub;

        /// <summary>Where the register was read (sensor or handheld), as stored with the report.</summary>
        public byte Source;

        /// <summary>Raw register bytes; null when the register is missing.</summary>
        public byte[] value;

        public ValidationData(int register, byte source, int sub, byte[] value)
        {
            this.register = register;
            Source = source;
            Sub = sub;
            this.value = value;
        }

        public int Register => register;

        public int Address => register;
    }
}
