/*
 * Holds one record linking an integer Id to a sensor's reference, extension and serial numbers,
 * full name, type, and the Pmc1Name and Pmc2Name values. It has no JSON attributes, so Json.NET
 * uses the property names unchanged. It has no equality override, so two instances compare by
 * reference.
 */
using Newtonsoft.Json;

namespace Arc.Communication.Common.Data
{
    public class UniqueSensorIdMap
    {
        /// <summary>
        /// Nothing here checks that Id is unique; any value is accepted.
        /// </summary>
        private int id;
        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        private string sensorRef;
        public string SensorRef
        {
            get { return sensorRef; }
            set { sensorRef = value; }
        }

        private string extensionNr;
        public string ExtensionNr
        {
            get { return extensionNr; }
            set { extensionNr = value; }
        }

        private string serialNr;
        public string SerialNr
        {
            get { return serialNr; }
            set { serialNr = value; }
        }

        private string fullName;
        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        private string sensorType;
        public string SensorType
        {
            get { return sensorType; }
            set { sensorType = value; }
        }

        private string pmc1Name;
        public string Pmc1Name
        {
            get { return pmc1Name; }
            set { pmc1Name = value; }
        }

        private string pmc2Name;
        public string Pmc2Name
        {
            get { return pmc2Name; }
            set { pmc2Name = value; }
        }
    }
}
