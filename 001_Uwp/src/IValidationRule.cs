/// <summary>
/// Exposes a rule's name and Execute, which returns an int result.
/// </summary>
internal interface IValidationRule
{
    string Name { get; }

    int Execute();
}
