namespace Arc.Communication.Common
{
    /// <summary>
    ///     Defines the progress callback for firmware updates in Arc Toolkit.
    /// </summary>
    /// <param name="percentageFinished">The percentage finished.</param>
    public delegate void ProgressCallback(float percentageFinished);
}
