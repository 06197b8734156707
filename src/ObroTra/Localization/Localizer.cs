/*
 * The interface language: the languages on offer, the saved choice and the one in effect, and the
 * lookup of texts. No translation table ships with this program, so English is the only language
 * and a text translates to itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class Localizer
{
    private const string LanguageSetting = "Language";

    private static readonly ToolOption English = new ToolOption("en", "English");

    private static ToolOption current = English;

    public static IEnumerable<ToolOption> languages => new[] { English };

    /// <summary>The saved choice; empty means the language of Windows.</summary>
    public static string GetSavedLanguage()
    {
        return RegistrySettings.ReadStringOrDefault(LanguageSetting, false) ?? string.Empty;
    }

    public static void SaveLanguage(string code)
    {
        RegistrySettings.SendSettings(LanguageSetting, code ?? string.Empty, false);
    }

    /// <summary>
    /// Puts a language in effect: the given one, or for an empty code the language of Windows,
    /// and English where that language is not on offer.
    /// </summary>
    public static void SetLanguage(string code)
    {
        if (string.IsNullOrEmpty(code)) code = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
        current = languages.FirstOrDefault(l => string.Equals(l.GetKey(), code, StringComparison.OrdinalIgnoreCase)) ?? English;
    }

    public static ToolOption GetCurrentLanguage()
    {
        return current;
    }

    public static string Translate(string text)
    {
        return text;
    }

    /// <summary>Translates format and fills its {0}, {1}, ... with args.</summary>
    public static string FormatText(string format, params object[] args)
    {
        return string.Format(CultureInfo.CurrentCulture, Translate(format), args);
    }

    /// <summary>
    /// format holds the singular and the plural form apart by '|', as "{0} file|{0} files"; a
    /// format without '|' serves both.
    /// </summary>
    public static string FormatPlural(string format, int count)
    {
        string[] forms = Translate(format).Split('|');
        return FormatText(count == 1 || forms.Length == 1 ? forms[0] : forms[1], count);
    }
}
