/*
 * Reads and writes conversion options as named string settings through RegistrySettings, taking
 * setting names and stored values from StringResources. The nullable static fields and
 * EngineChoices act as overrides: when one holds a value, the matching getter returns it without
 * reading the stored setting. ResolveEngine combines the edition with the per-family choice.
 * MapAction turns an action's output type into the family used as the key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ObroTra.BaseTools.Rules.Actions;
using ObroTra.Conversions.Engines;

public static class ConversionSettings
{
    internal static LicenseKind? CachedEdition;

    internal static Dictionary<ComboKey, EngineChoice> EngineChoices;

    internal static int? CachedMaxThreads;

    internal static bool? CachedFlag;

    public static readonly ComboKey[] SupportedFormats = new ComboKey[]
    {
        ComboKey.Words,
        ComboKey.Pdf,
        ComboKey.Cells,
        ComboKey.Slides,
        ComboKey.Imaging,
        ComboKey.Email
    };

    public static LicenseKind GetEdition()
    {
        if (CachedEdition.HasValue)
        {
            return CachedEdition.Value;
        }
        string text = ReadSetting(StringResources.Lookup(2038909432));
        // Free and Custom each need an exact match with their resource string; any other text,
        // including null from a missing or failing read, gives Internal.
        LicenseKind result = ((text == StringResources.Lookup(2038909411)) ? LicenseKind.Free : ((!(text == StringResources.Lookup(2038910486))) ? LicenseKind.Internal : LicenseKind.Custom));
        return result;
    }

    public static void SetEdition(LicenseKind value)
    {
        string setting = StringResources.Lookup(2038909432);
        string text;
        switch (value)
        {
        case LicenseKind.Custom:
            text = StringResources.Lookup(2038910486);
            break;
        case LicenseKind.Free:
            text = StringResources.Lookup(2038909411);
            break;
        default:
            // GetEdition reads this string as Internal through its fallthrough, so Internal and
            // any other value round-trip to Internal.
            text = StringResources.Lookup(2038910475);
            break;
        }
        WriteSetting(setting, text);
    }

    public static EngineChoice GetEngineChoice(ComboKey family)
    {
        // An EngineChoices dictionary replaces the stored settings entirely, and a family missing
        // from it gives Free.
        if (EngineChoices != null)
        {
            if (!EngineChoices.TryGetValue(family, out var value))
            {
                return EngineChoice.Free;
            }
            return value;
        }
        // The result is Internal only when the stored text equals the string SetEngineChoice
        // writes for Internal; anything else, null included, gives Free.
        if (!(ReadSetting(StringResources.Lookup(2038910522) + GetEngineKey(family)) == StringResources.Lookup(2038910475)))
        {
            return EngineChoice.Free;
        }
        return EngineChoice.Internal;
    }

    public static void SetEngineChoice(ComboKey family, EngineChoice value)
    {
        WriteSetting(StringResources.Lookup(2038910522) + GetEngineKey(family), (value == EngineChoice.Internal) ? StringResources.Lookup(2038910475) : StringResources.Lookup(2038909411));
    }

    public static EngineChoice ResolveEngine(ComboKey family)
    {
        // Only the Custom edition consults the per-family choice; Free forces Free and every other
        // edition forces Internal.
        switch (GetEdition())
        {
        case LicenseKind.Free:
            return EngineChoice.Free;
        case LicenseKind.Custom:
            return GetEngineChoice(family);
        default:
            return EngineChoice.Internal;
        }
    }

    public static int GetMaxThreads()
    {
        if (CachedMaxThreads.HasValue)
        {
            return CachedMaxThreads.Value;
        }
        // NumberStyles.None accepts digits only, so a sign, spaces or a missing setting fail and
        // give 3. Parsed values are capped at 5, so 8 gives 5 and 0 stays 0.
        if (!int.TryParse(ReadSetting(StringResources.Lookup(2038910498)), NumberStyles.None, CultureInfo.InvariantCulture, out var result))
        {
            return 3;
        }
        return Math.Min(result, 5);
    }

    public static void SetMaxThreads(int value)
    {
        // Clamps to 0 to 5 before storing, so -2 is stored as 0 and 9 as 5.
        WriteSetting(StringResources.Lookup(2038910498), Math.Max(0, Math.Min(5, value)).ToString(CultureInfo.InvariantCulture));
    }

    public static bool IsEnabled()
    {
        if (CachedFlag.HasValue)
        {
            return CachedFlag.Value;
        }
        // Disabled only when the stored text equals the string SetEnabled writes for false; a
        // missing setting counts as enabled.
        return ReadSetting(StringResources.Lookup(2038910533)) != StringResources.Lookup(2038909607);
    }

    public static void SetEnabled(bool value)
    {
        WriteSetting(StringResources.Lookup(2038910533), value ? StringResources.Lookup(2038909659) : StringResources.Lookup(2038909607));
    }

    public static string GetCustomPath()
    {
        return ReadSetting(StringResources.Lookup(2038910565)) ?? string.Empty;
    }

    public static void SetCustomPath(string value)
    {
        WriteSetting(StringResources.Lookup(2038910565), (value ?? string.Empty).Trim());
    }

    public static ComboKey? MapAction(string saveInTypeName, bool isEmailInput)
    {
        // The email flag wins over any type name; an unrecognised type name gives null.
        if (isEmailInput)
        {
            return ComboKey.Email;
        }
        if (saveInTypeName == DocConversionAction.WordsType)
        {
            return ComboKey.Words;
        }
        if (saveInTypeName == DocConversionAction.PDF_KEY)
        {
            return ComboKey.Pdf;
        }
        if (saveInTypeName == DocConversionAction.SlidesType)
        {
            return ComboKey.Slides;
        }
        if (saveInTypeName == DocConversionAction.CELLS_KEY)
        {
            return ComboKey.Cells;
        }
        if (saveInTypeName == DocConversionAction.ImagingType)
        {
            return ComboKey.Imaging;
        }
        return null;
    }

    internal static string GetEngineKey(ComboKey family)
    {
        switch (family)
        {
        case ComboKey.Words:
            return StringResources.Lookup(2038910607);
        case ComboKey.Pdf:
            return StringResources.Lookup(2038895520);
        case ComboKey.Cells:
            return StringResources.Lookup(2038907438);
        case ComboKey.Slides:
            return StringResources.Lookup(2038910655);
        case ComboKey.Imaging:
            return StringResources.Lookup(2038907401);
        // Email and any other family share the default key.
        default:
            return StringResources.Lookup(2038907450);
        }
    }

    private static string ReadSetting(string name)
    {
        try
        {
            return RegistrySettings.ReadStringOrDefault(name, false);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static void WriteSetting(string name, string value)
    {
        // There is no exception handling here, so write failures reach the caller of each setter.
        RegistrySettings.SendSettings(name, value, false);
    }
}
