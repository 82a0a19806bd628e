/// <summary>
/// The table of hidden strings its callers look up by number. The strings are not in the repo and are not
/// decoded: every lookup gives an empty string.
/// </summary>
internal static class StringLookup
{
    public static string dy(int id)
    {
        return string.Empty;
    }
}
