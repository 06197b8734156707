/// <summary>
/// Declares license kinds and the names of icons the user interface shows, one member per icon.
/// </summary>
public enum LicenseKind { Internal, Free, Custom };

/// <summary>
/// Member order sets the underlying values, starting at 0 for FolderAdd.
/// </summary>
public enum IconName
{
    FolderAdd,
    Edit,
    Delete,
    ArrowReset,
    CheckmarkCircle,
    ErrorCircle,
    Circle,
    DocumentArrowRight,
    FolderSync,
    Settings,
    Key,
    ShieldCheckmark,
    Play,
    DocumentAdd,
    FolderOpen,
    FolderArrowRight,
    Broom,
    Open,
    ArrowExit,
    ChatHelp,
    DocumentText,
    Cart,
    KeyReset,
    Save,
    SaveCopy,
    Globe,
    History,
    FolderSearch,
    AddCircle,
    ArrowUp,
    ArrowDown,
    Color,
    Document,
    DocumentPdf,
    DocumentTable,
    SlideText,
    Image,
    Mail,
    Code
}
