/*
 * Shapes one sensor's readings for JSON, using many of the same keys as Sensor but with types from
 * the communication library. The communication type is the CommunicationType enum instead of an
 * int, the RF address is a byte array, and the Modbus address is unsigned. Only Pmc1Value stays
 * nullable. Every other number defaults to 0 when its key is absent, so a limit of 0 cannot be
 * told apart from a missing one. WeldetixData is the one property whose output depends on null
 * handling: it is dropped from the JSON when it is null.
 */
using Arc.Communication.Common.Data;
using Arc.Communication.Common.Enums;
using Newtonsoft.Json;

namespace ArcAir.Models;

public class SensorViewModel
{
    private CommunicationType communicationType;
    private byte[] rfAddress;
    private uint modbusAddress;
    private string measuringPoint;
    private string pmc1Name;
    private float? pmc1Value;
    private string pmc1Unit;
    private float pmc1Min;
    private float pmc1Max;
    private uint pmcStatus;
    private float pmc6Value;
    private string pmc6Unit;
    private float pmc6Min;
    private float pmc6Max;
    private WeldetixData weldetixData;
    [JsonProperty("commType")]
    public CommunicationType CommunicationType
    {
        get
        {
            return communicationType;
        }
        set
        {
            communicationType = value;
        }
    }

    /// <summary>
    /// Newtonsoft writes and reads a byte array as a base64 string, so "rfAddress" here holds
    /// base64 text. A Sensor.RfAddress string parses into this property only if it is valid base64.
    /// </summary>
    [JsonProperty("rfAddress")]
    public byte[] RfAddress
    {
        get
        {
            return rfAddress;
        }
        set
        {
            rfAddress = value;
        }
    }

    /// <summary>
    /// uint here but int? in Sensor, so a value that is absent in the JSON becomes 0 rather than
    /// null.
    /// </summary>
    [JsonProperty("modbusAddress")]
    public uint ModbusAddress
    {
        get
        {
            return modbusAddress;
        }
        set
        {
            modbusAddress = value;
        }
    }

    [JsonProperty("measuringPoint")]
    public string MeasuringPoint
    {
        get
        {
            return measuringPoint;
        }
        set
        {
            measuringPoint = value;
        }
    }

    [JsonProperty("pmc1Name")]
    public string Pmc1Name
    {
        get
        {
            return pmc1Name;
        }
        set
        {
            pmc1Name = value;
        }
    }

    /// <summary>
    /// Nullable, unlike Pmc6Value, so a missing first reading is written out as null rather than 0.
    /// </summary>
    [JsonProperty("pmc1Value")]
    public float? Pmc1Value
    {
        get
        {
            return pmc1Value;
        }
        set
        {
            pmc1Value = value;
        }
    }

    [JsonProperty("pmc1Unit")]
    public string Pmc1Unit
    {
        get
        {
            return pmc1Unit;
        }
        set
        {
            pmc1Unit = value;
        }
    }

    /// <summary>
    /// Not nullable here, although Sensor holds the same keys as float?. A null limit from Sensor
    /// data has no representation in this class.
    /// </summary>
    [JsonProperty("pmc1Min")]
    public float Pmc1Min
    {
        get
        {
            return pmc1Min;
        }
        set
        {
            pmc1Min = value;
        }
    }

    [JsonProperty("pmc1Max")]
    public float Pmc1Max
    {
        get
        {
            return pmc1Max;
        }
        set
        {
            pmc1Max = value;
        }
    }

    /// <summary>
    /// Unsigned here, while Sensor.PmcStatus is a signed int under the same key.
    /// </summary>
    [JsonProperty("pmcStatus")]
    public uint PmcStatus
    {
        get
        {
            return pmcStatus;
        }
        set
        {
            pmcStatus = value;
        }
    }

    [JsonProperty("pmc6Value")]
    public float Pmc6Value
    {
        get
        {
            return pmc6Value;
        }
        set
        {
            pmc6Value = value;
        }
    }

    [JsonProperty("pmc6Unit")]
    public string Pmc6Unit
    {
        get
        {
            return pmc6Unit;
        }
        set
        {
            pmc6Unit = value;
        }
    }

    [JsonProperty("pmc6Min")]
    public float Pmc6Min
    {
        get
        {
            return pmc6Min;
        }
        set
        {
            pmc6Min = value;
        }
    }

    [JsonProperty("pmc6Max")]
    public float Pmc6Max
    {
        get
        {
            return pmc6Max;
        }
        set
        {
            pmc6Max = value;
        }
    }

    /// <summary>
    /// With NullValueHandling.Ignore, the key is omitted from the output when the value is null. A
    /// null in incoming JSON is skipped, which leaves the property at its current value.
    /// </summary>
    [JsonProperty("weldetixData", NullValueHandling = NullValueHandling.Ignore)]
    public WeldetixData WeldetixData
    {
        get
        {
            return weldetixData;
        }
        set
        {
            weldetixData = value;
        }
    }
}
