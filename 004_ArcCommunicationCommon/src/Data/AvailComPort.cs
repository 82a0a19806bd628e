using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    /// <summary>
    ///  The Serial Port information.
    /// </summary>
    public class AvailComPort
    {
        private string _manufacturerName;
        private string _productName;
        private string _friendlyName;
        private int _port;

        #region Attributes
        /// <summary>
        /// Gets or sets the name of the manufacturer.
        /// </summary>
        /// <value>The name of the manufacturer.</value>
        [JsonProperty("manufacturerName")]
        public string ManufacturerName
        {
            get { return _manufacturerName; }
            set { _manufacturerName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        [JsonProperty("productName")]
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the friendly.
        /// </summary>
        /// <value>The name of the friendly.</value>
        [JsonProperty("friendlyName")]
        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }
        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        /// <value>The port.</value>
        [JsonProperty("port")]
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        #endregion

        /// <summary>
        /// Throws NullReferenceException if any of the three name strings is null.
        /// </summary>
        public override int GetHashCode()
        {
            // Combines fields as ((391 + m) * 23 + p) * 23 ... with unchecked wraparound, so equal
            // objects from Equals get equal hashes.
            const int baseHash = 391;
            const int multiplier = 23;
            var hash = baseHash;
            unchecked
            {
                hash = hash + ManufacturerName.GetHashCode();

                hash *= multiplier;

                hash = hash + ProductName.GetHashCode();
                hash *= multiplier;

                hash = hash + FriendlyName.GetHashCode();
                hash *= multiplier;

                hash = hash + Port.GetHashCode();
            }

            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Exact type match, so a derived class instance never equals a base instance.
            if (GetType() != obj.GetType()) return false;

            var other = (AvailComPort)obj;

            // String equality is ordinal and case-sensitive; two nulls compare equal here even
            // though GetHashCode would throw for them.
            return this.ManufacturerName == other.ManufacturerName &&
                   this.ProductName == other.ProductName &&
                   this.FriendlyName == other.FriendlyName &&
                   this.Port == other.Port;
        }
    }
}
