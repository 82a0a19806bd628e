/*
 * Builds a reduced copy of a multivariate analysis model that holds only the fields a checksum is
 * calculated over: id, creation time and date, organism, used variables, ridge coefficients and
 * intercept, and responses with their units. The constructor copies these from the full model. The
 * full model's creator, names, description, metadata, R² scores, batches, devices, modification
 * time and stored checksum are left out.
 */
using Newtonsoft.Json;

namespace ArcAir.Models.MultiVariateDataAnalysis;

/// <summary>
/// This model is only used to calculate the checksum
/// </summary>
public class MultiVariateDataAnalysisChecksumModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MultiVariateDataAnalysisChecksumModel" /> class.
    /// </summary>
    public MultiVariateDataAnalysisChecksumModel(MultiVariateDataAnalysisModel completeMvdaModel)
    {
        // Arrays are assigned by reference, so this instance shares them with the full model. A
        // null argument throws a NullReferenceException here.
        Id = completeMvdaModel.Id;
        CreationTime = completeMvdaModel.CreationTime;
        CreationDate = completeMvdaModel.CreationDate;
        Organism = completeMvdaModel.Organism;
        UsedVariables = completeMvdaModel.UsedVariables;
        RidgeCoefficients = completeMvdaModel.RidgeCoefficients;
        RidgeIntercept = completeMvdaModel.RidgeIntercept;
        Responses = completeMvdaModel.Responses;
        ResponseUnits = completeMvdaModel.ResponseUnits;
    }

    #region Json mapped

    [JsonProperty("id")]
    public long Id { get; set; }

    [JsonProperty("creation_date")]
    public string CreationDate { get; set; }

    [JsonProperty("creation_time")]
    public string CreationTime { get; set; }

    [JsonProperty("organism")]
    public string Organism { get; set; }

    [JsonProperty("used_variables")]
    public string[] UsedVariables { get; set; }

    [JsonProperty("ridge_coefficients")]
    public string[] RidgeCoefficients { get; set; }

    [JsonProperty("ridge_intercept")]
    public string RidgeIntercept { get; set; }

    [JsonProperty("responses")]
    public string[] Responses { get; set; }

    [JsonProperty("response_units")]
    public string[] ResponseUnits { get; set; }

    #endregion
}
