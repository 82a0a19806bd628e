/*
 * Describes one Y-axis setup, linked to an experiment by ExperimentId and to a measuring point and
 * string guid. Its lower and upper bounds are AxisRange objects, and its kind is an AxisType. All
 * six values are plain JSON-mapped properties. Nothing here checks that both bounds are set or
 * that the minimum is below the maximum.
 */
using System;
using Newtonsoft.Json;

namespace ArcAir.Models;

public class YAxisConfiguration
{
    private Guid experimentId;
    private string measuringPoint;
    private string guid;
    private AxisRange minValueY;
    private AxisRange maxValueY;
    private AxisType axisType;
    /// <summary>
    /// ExperimentId is a System.Guid while Guid is a string, so the two ids deserialize under
    /// different rules. A malformed experiment id fails; a malformed guid is accepted as text.
    /// </summary>
    [JsonProperty("experimentId")]
    public Guid ExperimentId
    {
        get
        {
            return experimentId;
        }
        set
        {
            experimentId = value;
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

    /// <summary>
    /// An absent key leaves MinValueY and MaxValueY at AxisRange's default.
    /// </summary>
    [JsonProperty("minValueY")]
    public AxisRange MinValueY
    {
        get
        {
            return minValueY;
        }
        set
        {
            minValueY = value;
        }
    }

    [JsonProperty("maxValueY")]
    public AxisRange MaxValueY
    {
        get
        {
            return maxValueY;
        }
        set
        {
            maxValueY = value;
        }
    }

    [JsonProperty("axisType")]
    public AxisType AxisType
    {
        get
        {
            return axisType;
        }
        set
        {
            axisType = value;
        }
    }
}
