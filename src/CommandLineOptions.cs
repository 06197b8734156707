/*
 * Holds conversion settings as plain values: each getter returns exactly what its setter last
 * stored, with no checking, defaulting or links between fields. Apart from the exclusion list,
 * every field starts as null, false or its type's default, so a new instance carries no settings
 * until the caller sets them.
 */
using System;
using System.Collections.Generic;

public sealed class CommandLineOptions
{
    /// <summary>
    /// Starts as the default CommandKind value, since the constructor sets nothing.
    /// </summary>
    CommandKind _source;
    /// <summary>
    /// Created once with the object and never replaced; there is no setter, so callers change
    /// exclusions by editing the list that GetExclusions returns.
    /// </summary>
    readonly List<string> _exclusions = new List<string>();
    string _displayName = null;
    bool _readOnly = false;
    bool _hidden = false;
    bool _compressed = false;
    bool _encrypted = false;
    bool _signed = false;
    string _comment = null;
    /// <summary>
    /// Nullable so that "not set" is kept apart from every number; both start as null.
    /// </summary>
    int? _priority, _quality;
    string _template = null;
    bool _preserveFormatting = false;
    bool _keepHistory = false;
    bool _overwriteExisting = false;
    bool _deleteSource = false;
    bool _openResult = false;
    string _outputFolder = null;
    string _outputName = null;
    string _extension = null;
    string _author = null;
    string _title = null;
    string _subject = null;
    string _keywords = null;
    string _language = null;
    string _encoding = null;
    bool _embedded = false;
    bool _compact = false;
    string _prefix = null;
    /// <summary>
    /// The three ValueSource references start as null and are stored as given, so two option
    /// objects set from the same instance share it.
    /// </summary>
    ValueSource _primaryAction = null;
    ValueSource _secondaryAction = null;
    ValueSource _fallbackAction = null;
    string _pattern = null;
    bool _recursive = false;
    bool _verbose = false;
    string _marker = null;

    /// <summary>
    /// Does nothing; all starting values come from the field initializers.
    /// </summary>
    public CommandLineOptions() { }

    public CommandKind GetSource() => _source;
    public void SetSource(CommandKind value)
        => _source = value;

    /// <summary>
    /// Unlike the other settings, this is an auto-property with its own hidden storage, and it
    /// starts as null.
    /// </summary>
    public string ToType { get; set; }

    /// <summary>
    /// Returns the live list rather than a copy, so the caller's additions and removals change this
    /// object's state directly.
    /// </summary>
    public List<String> GetExclusions() => _exclusions;

    public string GetDisplayName() => _displayName;

    public void SetDisplayName(string value)
        => _displayName = value;

    public bool GetReadOnly() => _readOnly;

    public void SetReadOnly(bool value)
        => _readOnly = value;

    public bool GetHidden() => _hidden;

    public void SetHidden(bool value)
        => _hidden = value;

    public bool GetCompressed() => _compressed;

    public void SetCompressed(bool value)
        => _compressed = value;

    public bool GetEncrypted() => _encrypted;

    public void SetEncrypted(bool value)
        => _encrypted = value;

    public bool GetSigned() => _signed;

    public void SetSigned(bool value)
        => _signed = value;

    public string GetComment() => _comment;

    public void SetComment(string value)
        => _comment = value;

    public int? GetPriority() => _priority;

    /// <summary>
    /// Null is stored as given, which returns the value to its unset starting state.
    /// </summary>
    public void SetPriority(int? value)
        => _priority = value;

    public int? GetQuality() => _quality;

    public void SetQuality(int? value)
        => _quality = value;

    public string GetTemplate() => _template;

    public void SetTemplate(string value)
        => _template = value;

    public bool GetPreserveFormatting() => _preserveFormatting;

    public void SetPreserveFormatting(bool value)
        => _preserveFormatting = value;

    public bool GetKeepHistory() => _keepHistory;

    public void SetKeepHistory(bool value)
        => _keepHistory = value;

    public bool GetOverwriteExisting() => _overwriteExisting;

    public void SetOverwriteExisting(bool value)
        => _overwriteExisting = value;

    public bool GetDeleteSource() => _deleteSource;

    public void SetDeleteSource(bool value)
        => _deleteSource = value;

    public bool GetOpenResult() => _openResult;

    public void SetOpenResult(bool value)
        => _openResult = value;

    /// <summary>
    /// Folder and name are separate strings; nothing here joins them into a path or checks either
    /// one.
    /// </summary>
    public string GetOutputFolder() => _outputFolder;

    public void SetOutputFolder(string value)
        => _outputFolder = value;

    public string GetOutputName() => _outputName;

    public void SetOutputName(string value)
        => _outputName = value;

    /// <summary>
    /// Stored exactly as passed; the class does not add or strip a leading dot.
    /// </summary>
    public string GetExtension() => _extension;

    public void SetExtension(string value)
        => _extension = value;

    public string GetAuthor() => _author;

    public void SetAuthor(string value)
        => _author = value;

    public string GetTitle() => _title;

    public void SetTitle(string value)
        => _title = value;

    public string GetSubject() => _subject;

    public void SetSubject(string value)
        => _subject = value;

    public string GetKeywords() => _keywords;

    public void SetKeywords(string value)
        => _keywords = value;

    public string GetLanguage() => _language;

    public void SetLanguage(string value)
        => _language = value;

    public string GetEncoding() => _encoding;

    public void SetEncoding(string value)
        => _encoding = value;

    public bool GetEmbedded() => _embedded;

    public void SetEmbedded(bool value)
        => _embedded = value;

    public bool GetCompact() => _compact;

    public void SetCompact(bool value)
        => _compact = value;

    public string GetPrefix() => _prefix;

    public void SetPrefix(string value)
        => _prefix = value;

    public ValueSource GetPrimaryAction() => _primaryAction;

    public void SetPrimaryAction(ValueSource value)
        => _primaryAction = value;

    public ValueSource GetSecondaryAction() => _secondaryAction;

    public void SetSecondaryAction(ValueSource value)
        => _secondaryAction = value;

    public ValueSource GetFallbackAction() => _fallbackAction;

    public void SetFallbackAction(ValueSource value)
        => _fallbackAction = value;

    public string GetPattern() => _pattern;

    public void SetPattern(string value)
        => _pattern = value;

    public bool GetRecursive() => _recursive;

    public void SetRecursive(bool value)
        => _recursive = value;

    public bool GetVerbose() => _verbose;

    public void SetVerbose(bool value)
        => _verbose = value;

    public string GetMarker() => _marker;

    /// <summary>
    /// Like every other setter, this overwrites the earlier value without notifying anything.
    /// </summary>
    public void SetMarker(string value)
        => _marker = value;
}
