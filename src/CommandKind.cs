/// <summary>
/// The command that CommandLineParser reads and CliRunner.Run carries out.
/// </summary>
public enum CommandKind
{
    Convert,
    Help,
    Version,
    ListModes,
    License
}
