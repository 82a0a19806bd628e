/*
 * Maps a saved multivariate analysis model from snake_case JSON. It records who created it and
 * when, the batches and devices it was built from, its ridge regression coefficients and
 * intercept, and the responses it predicts with their units. It also holds its training and
 * validation R² scores and a checksum. A checksum model built from an instance copies a subset of
 * these fields.
 */
using System;
using Newtonsoft.Json;

namespace ArcAir.Models.MultiVariateDataAnalysis;

public class MultiVariateDataAnalysisModel
{
    #region Json mapped

    [JsonProperty("id")]
    public long Id { get; set; }

    [JsonProperty("created_by")]
    public string CreatedBy { get; set; }

    [JsonProperty("response_units")]
    public string[] ResponseUnits { get; set; }

    [JsonProperty("creation_time")]
    public string CreationTime { get; set; }

    [JsonProperty("creation_date")]
    public string CreationDate { get; set; }

    [JsonProperty("used_batch_names")]
    public string[] UsedBatchNames { get; set; }

    [JsonProperty("device_serial_numbers")]
    public string[] DeviceSerialNumbers { get; set; }

    [JsonProperty("meta")]
    public Meta Meta { get; set; }

    [JsonProperty("extended_name")]
    public string ExtendedName { get; set; }

    [JsonProperty("organism_name")]
    public string OrganismName { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    /// <summary>
    /// This is not nullable, so a missing modification_time leaves the default DateTimeOffset
    /// value.
    /// </summary>
    [JsonProperty("modification_time")]
    public DateTimeOffset ModificationTime { get; set; }

    [JsonProperty("organism")]
    public string Organism { get; set; }

    [JsonProperty("used_variables")]
    public string[] UsedVariables { get; set; }

    /// <summary>
    /// JsonIgnore excludes this property from both reading and writing, so a model_function value
    /// in the JSON is not loaded.
    /// </summary>
    [JsonProperty("model_function")]
    [JsonIgnore]
    public string ModelFunction { get; set; }

    [JsonProperty("r2_training")]
    public double R2Training { get; set; }

    [JsonProperty("r2_validation")]
    public double R2Validation { get; set; }

    [JsonProperty("responses")]
    public string[] Responses { get; set; }

    /// <summary>
    /// The coefficients and the intercept below are held as strings, not as numbers.
    /// </summary>
    [JsonProperty("ridge_coefficients")]
    public string[] RidgeCoefficients { get; set; }

    [JsonProperty("ridge_intercept")]
    public string RidgeIntercept { get; set; }

    [JsonProperty("used_batches")]
    public long[] UsedBatches { get; set; }

    [JsonProperty("checksum")]
    public string Checksum { get; set; }

    #endregion
}
