/*
 * Holds one record of readings for six numbered sensor slots, alongside a timestamp, a second
 * timestamp string, an experiment id, an event list and one temperature note. Every member is a
 * plain get/set pair over a private field. Each slot keeps the same fifteen values: a measuring
 * point, a string id, a Pmc1 name, value and unit, a note, a Cond value, unit and comment, a
 * temperature and its unit, a status string, and one WeldetixData, DencyteeData and GlucoseData
 * object. No accessor validates, converts or raises change notifications, so whatever a caller
 * stores, null included, is read back unchanged. Clone gives callers a second record that starts
 * with the same values.
 */
using Arc.Communication.Common.Data;
using System;
using System.Collections.Generic;

namespace ArcAir.Models
{
    /// <summary>
    /// Model for storing sensor data per tab.
    /// </summary>
    public class ExperimentData : ICloneable
    {
        /// <summary>
        /// Sets nothing. After construction every string, float?, Events and sensor-data reference
        /// is null and ExperimentId is Guid.Empty, so callers must assign the Events list and any
        /// WeldetixData, DencyteeData or GlucoseData before using them through this object.
        /// </summary>
        public ExperimentData()
        {
        }

        // Property backing fields - organized by sensor
        // Sensor 1
        private string _Timestamp1;
        /// <summary>
        /// A second timestamp string held independently of _Timestamp1; nothing here copies one
        /// into the other or checks the format of either, so keeping the two consistent is left to
        /// the callers.
        /// </summary>
        private string _TimestampOriginal1;
        /// <summary>
        /// A System.Guid, unlike the per-sensor _GuidN fields, which are strings; as a value type
        /// it defaults to Guid.Empty rather than null.
        /// </summary>
        private Guid _ExperimentId1;
        /// <summary>
        /// The constructor does not create this list, so it stays null until a caller assigns one,
        /// and readers must check for null before enumerating it.
        /// </summary>
        private List<Event> _Events1;
        /// <summary>
        /// From here each slot repeats the same fifteen fields in the same order and types; nothing
        /// links the slots, so a field added to one slot exists only in that slot.
        /// </summary>
        private string _MeasuringPoint1;
        /// <summary>
        /// Stored as a string, not a System.Guid, so any text is accepted and no parsing or format
        /// check happens here.
        /// </summary>
        private string _Guid1;
        private string _Pmc1Name1;
        /// <summary>
        /// Nullable so that a missing reading can be told apart from 0; the name and unit strings
        /// beside it are separate fields and can be set or left null independently of it.
        /// </summary>
        private float? _Pmc1Value1;
        private string _Pmc1Unit1;
        private string _Note1;
        /// <summary>
        /// Follows the same pattern as Pmc1: a nullable value with its own unit and comment
        /// strings, none of which is checked against the others.
        /// </summary>
        private float? _CondValue1;
        private string _CondUnit1;
        private string _CondComment1;
        /// <summary>
        /// Each slot has its own temperature, with the unit kept as a separate string; values are
        /// stored as given, with no conversion between units.
        /// </summary>
        private float? _Temperature1;
        private string _TemperatureUnit1;
        /// <summary>
        /// Free text; this class defines no set of allowed status values.
        /// </summary>
        private string _SensorStatus1;
        /// <summary>
        /// The three device-specific objects sit side by side in every slot; nothing here requires
        /// that only one of them be set or that any be set at all.
        /// </summary>
        private WeldetixData _WeldetixData1;
        private DencyteeData _DencyteeData1;
        private GlucoseData _GlucoseData1;

        // Sensor 2
        private string _MeasuringPoint2;
        /// <summary>
        /// Slots 2 to 6 have no timestamp, experiment id or event fields; those exist only once, in
        /// the sensor 1 group.
        /// </summary>
        private string _Guid2;
        private string _Pmc1Name2;
        private float? _Pmc1Value2;
        private string _Pmc1Unit2;
        private string _Note2;
        private float? _CondValue2;
        private string _CondUnit2;
        private string _CondComment2;
        private float? _Temperature2;
        private string _TemperatureUnit2;
        private string _SensorStatus2;
        private WeldetixData _WeldetixData2;
        private DencyteeData _DencyteeData2;
        private GlucoseData _GlucoseData2;

        // Sensor 3
        private string _MeasuringPoint3;
        private string _Guid3;
        private string _Pmc1Name3;
        private float? _Pmc1Value3;
        private string _Pmc1Unit3;
        private string _Note3;
        private float? _CondValue3;
        private string _CondUnit3;
        private string _CondComment3;
        private float? _Temperature3;
        private string _TemperatureUnit3;
        private string _SensorStatus3;
        private WeldetixData _WeldetixData3;
        private DencyteeData _DencyteeData3;
        private GlucoseData _GlucoseData3;


        // Sensor 4
        private string _MeasuringPoint4;
        private string _Guid4;
        private string _Pmc1Name4;
        private float? _Pmc1Value4;
        private string _Pmc1Unit4;
        private string _Note4;
        private float? _CondValue4;
        private string _CondUnit4;
        private string _CondComment4;
        private float? _Temperature4;
        private string _TemperatureUnit4;
        private string _SensorStatus4;
        private WeldetixData _WeldetixData4;
        private DencyteeData _DencyteeData4;
        private GlucoseData _GlucoseData4;

        // Sensor 5
        private string _MeasuringPoint5;
        private string _Guid5;
        private string _Pmc1Name5;
        private float? _Pmc1Value5;
        private string _Pmc1Unit5;
        private string _Note5;
        private float? _CondValue5;
        private string _CondUnit5;
        private string _CondComment5;
        private float? _Temperature5;
        private string _TemperatureUnit5;
        private string _SensorStatus5;
        private WeldetixData _WeldetixData5;
        private DencyteeData _DencyteeData5;
        private GlucoseData _GlucoseData5;

        // Sensor 6
        private string _MeasuringPoint6;
        /// <summary>
        /// Slot 6 is the highest slot; there is no indexer or collection over the slots, so each
        /// one is reached only through its own named properties.
        /// </summary>
        private string _Guid6;
        private string _Pmc1Name6;
        private float? _Pmc1Value6;
        private string _Pmc1Unit6;
        private string _Note6;
        private float? _CondValue6;
        private string _CondUnit6;
        private string _CondComment6;
        private float? _Temperature6;
        private string _TemperatureUnit6;
        private string _SensorStatus6;
        private WeldetixData _WeldetixData6;
        private DencyteeData _DencyteeData6;
        private GlucoseData _GlucoseData6;

        // Note temperature
        private string _NoteTemperature;

        #region Sensor 1 properties

        /// <summary>
        /// Named without a sensor suffix although it wraps _Timestamp1; the same holds for
        /// TimestampOriginal, ExperimentId and Events, which have no counterparts for slots 2 to 6.
        /// </summary>
        public string Timestamp 
        { 
            get => _Timestamp1;
            set => _Timestamp1 = value;
        }

        public string TimestampOriginal 
        { 
            get => _TimestampOriginal1;
            set => _TimestampOriginal1 = value;
        }

        public Guid ExperimentId 
        { 
            get => _ExperimentId1;
            set => _ExperimentId1 = value;
        }

        /// <summary>
        /// The getter returns the stored list itself, so adding or removing items through it
        /// changes this object's state without going through the setter.
        /// </summary>
        public List<Event> Events 
        { 
            get => _Events1;
            set => _Events1 = value;
        }

        /// <summary>
        /// Each SensorN property below passes straight through to its numbered field, with no
        /// trimming, validation or conversion, so a null or empty value set here is read back as it
        /// is.
        /// </summary>
        public string MeasuringPointSensor1 
        { 
            get => _MeasuringPoint1;
            set => _MeasuringPoint1 = value;
        }

        /// <summary>
        /// Returns the raw string; a caller that needs a System.Guid must parse it and must handle
        /// text that is not a valid Guid.
        /// </summary>
        public string GuidSensor1 
        { 
            get => _Guid1;
            set => _Guid1 = value;
        }

        public string Pmc1NameSensor1 
        { 
            get => _Pmc1Name1;
            set => _Pmc1Name1 = value;
        }

        /// <summary>
        /// When HasValue is false, no reading was stored, and reading .Value in that case throws
        /// InvalidOperationException.
        /// </summary>
        public float? Pmc1ValueSensor1 
        { 
            get => _Pmc1Value1;
            set => _Pmc1Value1 = value;
        }

        public string Pmc1UnitSensor1 
        { 
            get => _Pmc1Unit1;
            set => _Pmc1Unit1 = value;
        }

        public string NoteSensor1 
        { 
            get => _Note1;
            set => _Note1 = value;
        }

        public float? CondValueSensor1 
        { 
            get => _CondValue1;
            set => _CondValue1 = value;
        }

        public string CondUnitSensor1 
        { 
            get => _CondUnit1;
            set => _CondUnit1 = value;
        }

        public string CondCommentSensor1 
        { 
            get => _CondComment1;
            set => _CondComment1 = value;
        }

        public float? TemperatureSensor1 
        { 
            get => _Temperature1;
            set => _Temperature1 = value;
        }

        public string TemperatureUnitSensor1 
        { 
            get => _TemperatureUnit1;
            set => _TemperatureUnit1 = value;
        }

        public string SensorStatusSensor1 
        { 
            get => _SensorStatus1;
            set => _SensorStatus1 = value;
        }

        /// <summary>
        /// Returns the stored object reference, so changing that object's members through the
        /// returned value changes this record too.
        /// </summary>
        public WeldetixData WeldetixDataSensor1 
        { 
            get => _WeldetixData1;
            set => _WeldetixData1 = value;
        }

        public DencyteeData DencyteeDataSensor1 
        { 
            get => _DencyteeData1;
            set => _DencyteeData1 = value;
        }

        public GlucoseData GlucoseDataSensor1 
        { 
            get => _GlucoseData1;
            set => _GlucoseData1 = value;
        }

        #endregion

        #region Sensor 2 properties

        /// <summary>
        /// Slot 2 properties mirror slot 1 name for name, with the Sensor2 suffix and the fields
        /// numbered 2; only the four unsuffixed properties have no equivalent here.
        /// </summary>
        public string MeasuringPointSensor2 
        { 
            get => _MeasuringPoint2;
            set => _MeasuringPoint2 = value;
        }

        public string GuidSensor2 
        { 
            get => _Guid2;
            set => _Guid2 = value;
        }

        public string Pmc1NameSensor2 
        { 
            get => _Pmc1Name2;
            set => _Pmc1Name2 = value;
        }

        public float? Pmc1ValueSensor2 
        { 
            get => _Pmc1Value2;
            set => _Pmc1Value2 = value;
        }

        public string Pmc1UnitSensor2 
        { 
            get => _Pmc1Unit2;
            set => _Pmc1Unit2 = value;
        }

        public string NoteSensor2 
        { 
            get => _Note2;
            set => _Note2 = value;
        }

        public float? CondValueSensor2 
        { 
            get => _CondValue2;
            set => _CondValue2 = value;
        }

        public string CondUnitSensor2 
        { 
            get => _CondUnit2;
            set => _CondUnit2 = value;
        }

        public string CondCommentSensor2 
        { 
            get => _CondComment2;
            set => _CondComment2 = value;
        }

        public float? TemperatureSensor2 
        { 
            get => _Temperature2;
            set => _Temperature2 = value;
        }

        public string TemperatureUnitSensor2 
        { 
            get => _TemperatureUnit2;
            set => _TemperatureUnit2 = value;
        }

        public string SensorStatusSensor2 
        { 
            get => _SensorStatus2;
            set => _SensorStatus2 = value;
        }

        public WeldetixData WeldetixDataSensor2 
        { 
            get => _WeldetixData2;
            set => _WeldetixData2 = value;
        }

        public DencyteeData DencyteeDataSensor2 
        { 
            get => _DencyteeData2;
            set => _DencyteeData2 = value;
        }

        public GlucoseData GlucoseDataSensor2 
        { 
            get => _GlucoseData2;
            set => _GlucoseData2 = value;
        }

        #endregion

        #region Sensor 3 properties

        /// <summary>
        /// As in every slot, setting one value does not clear or update the others, so a slot can
        /// hold a value whose unit is missing or belongs to an earlier value.
        /// </summary>
        public string MeasuringPointSensor3 
        { 
            get => _MeasuringPoint3;
            set => _MeasuringPoint3 = value;
        }

        public string GuidSensor3 
        { 
            get => _Guid3;
            set => _Guid3 = value;
        }

        public string Pmc1NameSensor3 
        { 
            get => _Pmc1Name3;
            set => _Pmc1Name3 = value;
        }

        public float? Pmc1ValueSensor3 
        { 
            get => _Pmc1Value3;
            set => _Pmc1Value3 = value;
        }

        public string Pmc1UnitSensor3 
        { 
            get => _Pmc1Unit3;
            set => _Pmc1Unit3 = value;
        }

        public string NoteSensor3 
        { 
            get => _Note3;
            set => _Note3 = value;
        }

        public float? CondValueSensor3 
        { 
            get => _CondValue3;
            set => _CondValue3 = value;
        }

        public string CondUnitSensor3 
        { 
            get => _CondUnit3;
            set => _CondUnit3 = value;
        }

        public string CondCommentSensor3 
        { 
            get => _CondComment3;
            set => _CondComment3 = value;
        }

        public float? TemperatureSensor3 
        { 
            get => _Temperature3;
            set => _Temperature3 = value;
        }

        public string TemperatureUnitSensor3 
        { 
            get => _TemperatureUnit3;
            set => _TemperatureUnit3 = value;
        }

        public string SensorStatusSensor3 
        { 
            get => _SensorStatus3;
            set => _SensorStatus3 = value;
        }

        public WeldetixData WeldetixDataSensor3 
        { 
            get => _WeldetixData3;
            set => _WeldetixData3 = value;
        }

        public DencyteeData DencyteeDataSensor3 
        { 
            get => _DencyteeData3;
            set => _DencyteeData3 = value;
        }

        public GlucoseData GlucoseDataSensor3 
        { 
            get => _GlucoseData3;
            set => _GlucoseData3 = value;
        }

        #endregion

        #region Sensor 4 properties

        /// <summary>
        /// Reading a slot that was never filled returns nulls rather than throwing, so an unused
        /// slot and a slot explicitly set to nulls look the same.
        /// </summary>
        public string MeasuringPointSensor4 
        { 
            get => _MeasuringPoint4;
            set => _MeasuringPoint4 = value;
        }

        public string GuidSensor4 
        { 
            get => _Guid4;
            set => _Guid4 = value;
        }

        public string Pmc1NameSensor4 
        { 
            get => _Pmc1Name4;
            set => _Pmc1Name4 = value;
        }

        public float? Pmc1ValueSensor4 
        { 
            get => _Pmc1Value4;
            set => _Pmc1Value4 = value;
        }

        public string Pmc1UnitSensor4 
        { 
            get => _Pmc1Unit4;
            set => _Pmc1Unit4 = value;
        }

        public string NoteSensor4 
        { 
            get => _Note4;
            set => _Note4 = value;
        }

        public float? CondValueSensor4 
        { 
            get => _CondValue4;
            set => _CondValue4 = value;
        }

        public string CondUnitSensor4 
        { 
            get => _CondUnit4;
            set => _CondUnit4 = value;
        }

        public string CondCommentSensor4 
        { 
            get => _CondComment4;
            set => _CondComment4 = value;
        }

        public float? TemperatureSensor4 
        { 
            get => _Temperature4;
            set => _Temperature4 = value;
        }

        public string TemperatureUnitSensor4 
        { 
            get => _TemperatureUnit4;
            set => _TemperatureUnit4 = value;
        }

        public string SensorStatusSensor4 
        { 
            get => _SensorStatus4;
            set => _SensorStatus4 = value;
        }

        public WeldetixData WeldetixDataSensor4 
        { 
            get => _WeldetixData4;
            set => _WeldetixData4 = value;
        }

        public DencyteeData DencyteeDataSensor4 
        { 
            get => _DencyteeData4;
            set => _DencyteeData4 = value;
        }

        public GlucoseData GlucoseDataSensor4 
        { 
            get => _GlucoseData4;
            set => _GlucoseData4 = value;
        }

        #endregion

        #region Sensor 5 properties

        /// <summary>
        /// The float? values here, as in every slot, are single precision, so a double from a
        /// caller needs an explicit cast and may lose precision.
        /// </summary>
        public string MeasuringPointSensor5 
        { 
            get => _MeasuringPoint5;
            set => _MeasuringPoint5 = value;
        }

        public string GuidSensor5 
        { 
            get => _Guid5;
            set => _Guid5 = value;
        }

        public string Pmc1NameSensor5 
        { 
            get => _Pmc1Name5;
            set => _Pmc1Name5 = value;
        }

        public float? Pmc1ValueSensor5 
        { 
            get => _Pmc1Value5;
            set => _Pmc1Value5 = value;
        }

        public string Pmc1UnitSensor5 
        { 
            get => _Pmc1Unit5;
            set => _Pmc1Unit5 = value;
        }

        public string NoteSensor5 
        { 
            get => _Note5;
            set => _Note5 = value;
        }

        public float? CondValueSensor5 
        { 
            get => _CondValue5;
            set => _CondValue5 = value;
        }

        public string CondUnitSensor5 
        { 
            get => _CondUnit5;
            set => _CondUnit5 = value;
        }

        public string CondCommentSensor5 
        { 
            get => _CondComment5;
            set => _CondComment5 = value;
        }

        public float? TemperatureSensor5 
        { 
            get => _Temperature5;
            set => _Temperature5 = value;
        }

        public string TemperatureUnitSensor5 
        { 
            get => _TemperatureUnit5;
            set => _TemperatureUnit5 = value;
        }

        public string SensorStatusSensor5 
        { 
            get => _SensorStatus5;
            set => _SensorStatus5 = value;
        }

        public WeldetixData WeldetixDataSensor5 
        { 
            get => _WeldetixData5;
            set => _WeldetixData5 = value;
        }

        public DencyteeData DencyteeDataSensor5 
        { 
            get => _DencyteeData5;
            set => _DencyteeData5 = value;
        }

        public GlucoseData GlucoseDataSensor5 
        { 
            get => _GlucoseData5;
            set => _GlucoseData5 = value;
        }

        #endregion

        #region Sensor 6 properties

        /// <summary>
        /// No property reports how many slots hold data; an unused slot simply keeps its default
        /// null values.
        /// </summary>
        public string MeasuringPointSensor6 
        { 
            get => _MeasuringPoint6;
            set => _MeasuringPoint6 = value;
        }

        public string GuidSensor6 
        { 
            get => _Guid6;
            set => _Guid6 = value;
        }

        public string Pmc1NameSensor6 
        { 
            get => _Pmc1Name6;
            set => _Pmc1Name6 = value;
        }

        public float? Pmc1ValueSensor6 
        { 
            get => _Pmc1Value6;
            set => _Pmc1Value6 = value;
        }

        public string Pmc1UnitSensor6 
        { 
            get => _Pmc1Unit6;
            set => _Pmc1Unit6 = value;
        }

        public string NoteSensor6 
        { 
            get => _Note6;
            set => _Note6 = value;
        }

        public float? CondValueSensor6 
        { 
            get => _CondValue6;
            set => _CondValue6 = value;
        }

        public string CondUnitSensor6 
        { 
            get => _CondUnit6;
            set => _CondUnit6 = value;
        }

        public string CondCommentSensor6 
        { 
            get => _CondComment6;
            set => _CondComment6 = value;
        }

        public float? TemperatureSensor6 
        { 
            get => _Temperature6;
            set => _Temperature6 = value;
        }

        public string TemperatureUnitSensor6 
        { 
            get => _TemperatureUnit6;
            set => _TemperatureUnit6 = value;
        }

        public string SensorStatusSensor6 
        { 
            get => _SensorStatus6;
            set => _SensorStatus6 = value;
        }

        public WeldetixData WeldetixDataSensor6 
        { 
            get => _WeldetixData6;
            set => _WeldetixData6 = value;
        }

        public DencyteeData DencyteeDataSensor6 
        { 
            get => _DencyteeData6;
            set => _DencyteeData6 = value;
        }

        public GlucoseData GlucoseDataSensor6 
        { 
            get => _GlucoseData6;
            set => _GlucoseData6 = value;
        }

        #endregion

        #region Note temperature

        /// <summary>
        /// A single string for the whole record, kept apart from the six per-sensor temperature and
        /// unit fields and not derived from any of them.
        /// </summary>
        public string NoteTemperature
        {
            get => _NoteTemperature;
            set => _NoteTemperature = value;
        }

        #endregion

        /// <summary>
        /// Creates a shallow copy of this object.
        /// </summary>
        /// <returns>
        /// New and cloned ExperimentData object
        /// </returns>
        public object Clone()
        {
            // MemberwiseClone copies only the references, so the clone and the original share the
            // same Events list and the same WeldetixData, DencyteeData and GlucoseData instances.
            // Adding or removing an event, or changing a field of one of those objects, through
            // either copy shows up in both. Reassigning a property on one copy does not affect the
            // other. Strings, Guid and float? values behave as independent copies because they are
            // immutable or value types.
            return (ExperimentData)this.MemberwiseClone();
        }
    }
}
