namespace Arc.Common.Helpers
{
    /// <summary>
    /// The namespace that 001's QuasavelDevice imports; none of its types is used there.
    /// </summary>
    public static class HelpersNamespace
    {
    }
}
