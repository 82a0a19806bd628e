/*
 * Carries one sensor record to and from JSON. Each private field is a plain backing store behind a
 * property, and the JsonProperty attribute on that property fixes the camelCase key. Renaming a C#
 * property therefore leaves the wire format unchanged, while editing an attribute string breaks
 * round-trips with data already written. Every numeric property except PmcStatus is nullable, so a
 * key that is absent or null stays null instead of becoming 0. The class holds no logic: no setter
 * validates a value or ties it to another property.
 */
using Newtonsoft.Json;

namespace ArcAir.Models;

public class Sensor
{
    private string guid;
    private string sensorId;
    private string measuringPoint;
    private string uniqueSensorId;
    private string rfAddress;
    private string btAddress;
    private int? modbusAddress;
    private int? commType;
    private string pmc1Name;
    private float? pmc1Value;
    private float? pmc1Min;
    private float? pmc1Max;
    private string pmc1Unit;
    private int pmcStatus;
    private float? pmc6Value;
    private float? pmc6Min;
    private float? pmc6Max;
    private string condUnit;
    private float? condMin;
    private float? condMax;
    private string pmc6Unit;
    private string firmwareVersion;
    private string[] processGroups;
    private string[] experiments;
    private float? pmc1ExperimentMin;
    private float? pmc1ExperimentMax;
    private float? pmc6ExperimentMin;
    private float? pmc6ExperimentMax;
    private AxisOptions axisOptions;
    private string rawSensorId;
    private bool isVCDSUWave;
    private bool isDeleted;
    /// <summary>
    /// Guid is a string, not System.Guid, so any text deserializes without error, including an
    /// empty or malformed id. SensorPosition.Guid and YAxisConfiguration.Guid are strings as well.
    /// </summary>
    [JsonProperty("guid")]
    public string Guid
    {
        get
        {
            return guid;
        }
        set
        {
            guid = value;
        }
    }

    [JsonProperty("sensorId")]
    public string SensorId
    {
        get
        {
            return sensorId;
        }
        set
        {
            sensorId = value;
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

    [JsonProperty("uniqueSensorId")]
    public string UniqueSensorId
    {
        get
        {
            return uniqueSensorId;
        }
        set
        {
            uniqueSensorId = value;
        }
    }

    [JsonProperty("rfAddress")]
    public string RfAddress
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

    [JsonProperty("btAddress")]
    public string BtAddress
    {
        get
        {
            return btAddress;
        }
        set
        {
            btAddress = value;
        }
    }

    /// <summary>
    /// The same "modbusAddress" key maps to a non-nullable uint in SensorViewModel. There, an
    /// absent key yields 0 instead of null.
    /// </summary>
    [JsonProperty("modbusAddress")]
    public int? ModbusAddress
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

    /// <summary>
    /// Held as a raw nullable int, while SensorViewModel reads the same "commType" key as the
    /// CommunicationType enum. The numbers stored here must match that enum's values for one JSON
    /// document to mean the same thing in both classes.
    /// </summary>
    [JsonProperty("commType")]
    public int? CommType
    {
        get
        {
            return commType;
        }
        set
        {
            commType = value;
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
    /// Null means no reading is present, which is different from a reading of 0. Code that compares
    /// this value with Pmc1Min or Pmc1Max must handle null, because lifted comparisons on float?
    /// return false when either side is null.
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

    [JsonProperty("pmc1Min")]
    public float? Pmc1Min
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
    public float? Pmc1Max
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
    /// PmcStatus is the only non-nullable number in the class. An absent key leaves it at 0, and
    /// under default settings Newtonsoft rejects a JSON null here with a serialization error.
    /// </summary>
    [JsonProperty("pmcStatus")]
    public int PmcStatus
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
    public float? Pmc6Value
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

    [JsonProperty("pmc6Min")]
    public float? Pmc6Min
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
    public float? Pmc6Max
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
    /// The cond group has a unit and limits but no value property, unlike the pmc1 and pmc6 groups.
    /// </summary>
    [JsonProperty("condUnit")]
    public string CondUnit
    {
        get
        {
            return condUnit;
        }
        set
        {
            condUnit = value;
        }
    }

    [JsonProperty("condMin")]
    public float? CondMin
    {
        get
        {
            return condMin;
        }
        set
        {
            condMin = value;
        }
    }

    [JsonProperty("condMax")]
    public float? CondMax
    {
        get
        {
            return condMax;
        }
        set
        {
            condMax = value;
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

    [JsonProperty("firmwareVersion")]
    public string FirmwareVersion
    {
        get
        {
            return firmwareVersion;
        }
        set
        {
            firmwareVersion = value;
        }
    }

    /// <summary>
    /// When the key is absent these arrays stay null rather than empty, so code that iterates
    /// ProcessGroups or Experiments needs a null check. A JSON [] gives an empty array.
    /// </summary>
    [JsonProperty("processGroups")]
    public string[] ProcessGroups
    {
        get
        {
            return processGroups;
        }
        set
        {
            processGroups = value;
        }
    }

    [JsonProperty("experiments")]
    public string[] Experiments
    {
        get
        {
            return experiments;
        }
        set
        {
            experiments = value;
        }
    }

    /// <summary>
    /// Each channel has a second min/max pair, separate from Pmc1Min/Pmc1Max and Pmc6Min/Pmc6Max.
    /// Nothing in this class keeps either pair ordered or consistent with the other.
    /// </summary>
    [JsonProperty("pmc1ExperimentMin")]
    public float? Pmc1ExperimentMin
    {
        get
        {
            return pmc1ExperimentMin;
        }
        set
        {
            pmc1ExperimentMin = value;
        }
    }

    [JsonProperty("pmc1ExperimentMax")]
    public float? Pmc1ExperimentMax
    {
        get
        {
            return pmc1ExperimentMax;
        }
        set
        {
            pmc1ExperimentMax = value;
        }
    }

    [JsonProperty("pmc6ExperimentMin")]
    public float? Pmc6ExperimentMin
    {
        get
        {
            return pmc6ExperimentMin;
        }
        set
        {
            pmc6ExperimentMin = value;
        }
    }

    [JsonProperty("pmc6ExperimentMax")]
    public float? Pmc6ExperimentMax
    {
        get
        {
            return pmc6ExperimentMax;
        }
        set
        {
            pmc6ExperimentMax = value;
        }
    }

    /// <summary>
    /// Newtonsoft deserializes this nested object into an AxisOptions instance; an absent or null
    /// key leaves it null.
    /// </summary>
    [JsonProperty("axisOptions")]
    public AxisOptions AxisOptions
    {
        get
        {
            return axisOptions;
        }
        set
        {
            axisOptions = value;
        }
    }

    [JsonProperty("rawSensorId")]
    public string RawSensorId
    {
        get
        {
            return rawSensorId;
        }
        set
        {
            rawSensorId = value;
        }
    }

    [JsonProperty("isVCDSUWave")]
    public bool IsVCDSUWave
    {
        get
        {
            return isVCDSUWave;
        }
        set
        {
            isVCDSUWave = value;
        }
    }

    /// <summary>
    /// A record with this flag set still deserializes as a normal Sensor. Excluding such records is
    /// left to whatever reads the flag.
    /// </summary>
    [JsonProperty("isDeleted")]
    public bool IsDeleted
    {
        get
        {
            return isDeleted;
        }
        set
        {
            isDeleted = value;
        }
    }
}
