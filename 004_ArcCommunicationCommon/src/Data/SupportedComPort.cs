/*
 * Identifies a COM port model by manufacturer and product name. It gives value equality over both
 * names and uses underscore-prefixed JSON names.
 */
using ArcComLibDotNet;
using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    public class SupportedComPort
    {
        private string manufacturerName;
        private string productName;

        [JsonProperty("_manufacturerName")]
        public string ManufacturerName
        {
            get { return manufacturerName; }
            set { manufacturerName = value; }
        }

        [JsonProperty("_productName")]
        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        public override int GetHashCode()
        {
            // Both names must be non-null before hashing. Equals handles nulls through ==, but
            // this method calls GetHashCode on each string.
            return (391 + ManufacturerName.GetHashCode()) * 23 + ProductName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var port = (SupportedComPort)obj;
            return ManufacturerName == port.ManufacturerName && ProductName == port.ProductName;
        }
    }
}
