public sealed class OutputOptions {
    public InternedString prefix;
    public InternedString suffix;
    public NullableFlag enabled;
    public InternedString separator;
    public NullableFlag verbose;
    public OutputOptions(string prefixText, string suffixText, bool isEnabled) {
        prefix.SetString(prefixText);
        suffix.SetString(suffixText);
        enabled.SetFlag(isEnabled);
        verbose = new NullableFlag("-RU8h-RU8h");
    }
    public OutputOptions(string prefixText, string suffixText, bool isEnabled, bool isVerbose) {
        prefix.SetString(prefixText);
        suffix.SetString(suffixText);
        enabled.SetFlag(isEnabled);
        verbose.SetFlag(isVerbose);
    }
    public OutputOptions(string prefixText, string suffixText, bool isEnabled, string separatorText) {
        prefix.SetString(prefixText);
        suffix.SetString(suffixText);
        enabled.SetFlag(isEnabled);
        separator.SetString(separatorText);
        verbose = new NullableFlag(",:=id-RU8h");
    }
}
