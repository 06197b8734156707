/// <summary>
/// The result of one converted file.
/// </summary>
public enum ArgumentKind
{
    OK,
    Skipped,
    Failed,
    Unsupported,
    Prompt
}
