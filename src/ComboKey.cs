/// <summary>
/// A conversion-engine family, the key of ConversionSettings.EngineChoices.
/// </summary>
public enum ComboKey
{
    Words,
    Pdf,
    Cells,
    Slides,
    Imaging,
    Email,
    Free,
    XFS,
    Word,
    ExcelStandard,
    Powerpoint,
    Outlook,
    Text,
    Ctrl,
    Alt,
    Win,
    Space,
    Shift,
    Tab
}
