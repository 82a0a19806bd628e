/*
 * Holds one sensor found during a scan, and Json.NET reads and writes it under the names given in
 * the attributes. Identity is narrower than the data. Equals and GetHashCode look only at
 * communication type, RfAddress bytes, ModbusAddress and SensorType. Two instances that differ
 * only in serial numbers, measurements, status or strength therefore compare equal and hash alike.
 * Both methods read RfAddress, which must be non-null for them to work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArcComLibDotNet;
using Arc.Communication.Common.Enums;
using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
	public class SensorScanData
	{
	    private CommunicationType communicationType;
        [JsonProperty("commType")]
	    public CommunicationType CommunicationType
	    {
	        get { return communicationType; }
	        set { communicationType = value; }
	    }

	    private byte[] rfAddress;
        [JsonProperty("rfAddress")]
        public byte[] RfAddress
	    {
	        get { return rfAddress; }
	        set { rfAddress = value; }
	    }

	    private uint modbusAddress;
        [JsonProperty("modbusAddress")]
        public uint ModbusAddress
	    {
	        get { return modbusAddress; }
	        set { modbusAddress = value; }
	    }

	    private string btAddress;
        [JsonProperty("btAddress")]
        public string BtAddress
	    {
	        get { return btAddress; }
	        set { btAddress = value; }
	    }

	    private string rawReferenceNumber;
        [JsonProperty("rawReferenceNumber")]
        public string RawReferenceNumber
	    {
	        get { return rawReferenceNumber; }
	        set { rawReferenceNumber = value; }
	    }

	    private string rawSerialNumber;
        [JsonProperty("rawSerialNumber")]
        public string RawSerialNumber
	    {
	        get { return rawSerialNumber; }
	        set { rawSerialNumber = value; }
	    }

	    private string rawExtensionNumber;
        [JsonProperty("rawExtensionNumber")]
        public string RawExtensionNumber
	    {
	        get { return rawExtensionNumber; }
	        set { rawExtensionNumber = value; }
	    }

	    private string measuringPoint;
        [JsonProperty("measuringPoint")]
        public string MeasuringPoint
	    {
	        get { return measuringPoint; }
            set { measuringPoint = value; }
	    }

	    private string sensorType;
        [JsonProperty("sensorType")]
        public string SensorType
	    {
	        get { return sensorType; }
	        set { sensorType = value; }
	    }

	    /// <summary>
	    /// A null list is left out of the JSON when serializing. A null in incoming JSON is
	    /// skipped, so the empty list set by the constructor stays.
	    /// </summary>
	    private List<Measurement> measurements;
        [JsonProperty("measurements", NullValueHandling = NullValueHandling.Ignore)]
        public List<Measurement> Measurements
	    {
	        get { return measurements; }
	        set { measurements = value; }
	    }

	    private uint pmcStatus;
        [JsonProperty("pmcStatus")]
        public uint PmcStatus
	    {
	        get { return pmcStatus; }
	        set { pmcStatus = value; }
	    }

	    /// <summary>
	    /// This property has no setter, so the list created in the constructor is the only one it
	    /// ever holds. Json.NET fills this existing list in place when deserializing.
	    /// </summary>
	    private readonly List<uint> warningAct;
        [JsonProperty("warningAct")]
        public List<uint> WarningAct
	    {
	        get { return warningAct; }
	    }

        private readonly List<uint> errorAct;
        [JsonProperty("errorAct")]
        public List<uint> ErrorAct
	    {
	        get { return errorAct; }
        }

        private short strength;
        [JsonProperty("strength")]
        public short Strength
	    {
	        get { return strength; }
	        set { strength = value; }
	    }

        /// <summary>
        /// Starts every list empty so callers can add items without null checks. Only Measurements
        /// can later be replaced, through its setter.
        /// </summary>
        public SensorScanData()
		{
			Measurements = new List<Measurement>();
			warningAct = new List<uint>();
            errorAct = new List<uint>();
		}

		/// <summary>
		/// Polynomial rolling hash over the characters of ids. (hash &lt;&lt; 5) - hash equals hash
		/// * 31, so each step is hash = hash * 31 + c.
		/// </summary>
		protected static Int32 ComputeHash(string ids)
		{
			var hash = 0;
            foreach (var c in ids)
            {
		        // For "ab": 0 * 31 + 97 = 97, then 97 * 31 + 98 = 3105. Int32 arithmetic wraps on
		        // overflow in the default unchecked context, so long strings still yield a value.
		        hash = (hash << 5) - hash + c;
            }
			return hash;
		}

	    public override Int32 GetHashCode()
		{
            // Builds a key string from the same four fields Equals compares, so equal instances
            // give equal strings and equal hashes. The enum is written as its integer value.
            var ids = ((Int32)CommunicationType).ToString();

            string base64 = Convert.ToBase64String(RfAddress);
            // An empty RfAddress encodes to an empty string and adds nothing to the key.
            if (!string.IsNullOrEmpty(base64))
            {
                ids += base64;
            }
            ids += ModbusAddress.ToString();

            if (!string.IsNullOrEmpty(SensorType))
            {
                ids += SensorType;
            }

            return ComputeHash(ids);
		}

	    public override bool Equals(object obj)
	    {
	        // Requires an exact runtime type match, so a subclass instance never equals a base
	        // instance in either direction.
	        if (obj == null || GetType() != obj.GetType())
	        {
	            return false;
            }

            var odata = (SensorScanData)obj;

            var result = CommunicationType == odata.CommunicationType;

            // The length check comes first so that odata.RfAddress[i] below stays in range during
            // the byte-by-byte comparison.
            if (RfAddress.Length != odata.RfAddress.Length)
            {
                return false;
            }
            if (RfAddress.Where((t, i) => t != odata.RfAddress[i]).Any())
            {
                return false;
            }
            result = result && ModbusAddress == odata.ModbusAddress;
            // Ordinal string ==: values that differ only in case are not equal, and two nulls
            // count as equal.
            result = result && SensorType == odata.SensorType;

            return result;
        }
    }
}
