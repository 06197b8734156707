/*
 * Represents a three-part version compared field by field, with Major most significant; Equals,
 * every comparison operator and == all go through CompareTo. Versions come from text through
 * TryParse or from an assembly's version through FromAssembly. Several static methods format the
 * version of the assembly containing this type for display, using separator strings from
 * StringResources.
 */
using System;
using System.Globalization;
using System.Reflection;

public struct SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
{
    public readonly int Major;

    public readonly int Minor;

    public readonly int Build;

    public SemanticVersion(int major, int minor, int build)
    {
        Major = major;
        Minor = minor;
        Build = build;
    }

    public static bool TryParse(string value, int buildFallback, out SemanticVersion result)
    {
        result = default(SemanticVersion);
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }
        string[] array = value.Trim().Split('.');
        int major;
        int minor;
        int build = buildFallback;
        if (array.Length < 2 || array.Length > 3)
        {
            return false;
        }
        if (!int.TryParse(array[0], NumberStyles.None, CultureInfo.InvariantCulture, out major))
        {
            return false;
        }
        if (!int.TryParse(array[1], NumberStyles.None, CultureInfo.InvariantCulture, out minor))
        {
            return false;
        }
        if (array.Length == 3 && !int.TryParse(array[2], NumberStyles.None, CultureInfo.InvariantCulture, out build))
        {
            return false;
        }
        result = new SemanticVersion(major, minor, build);
        return true;
    }

    public static SemanticVersion FromAssembly(Assembly assembly)
    {
        Version version = assembly.GetName().Version;
        return new SemanticVersion(version.Major, version.Minor, Math.Max(0, (version.Revision > 0) ? version.Revision : version.Build));
    }

    public int CompareTo(SemanticVersion other)
    {
        int num = Major.CompareTo(other.Major);
        if (num != 0)
        {
            return num;
        }
        num = Minor.CompareTo(other.Minor);
        if (num != 0)
        {
            return num;
        }
        return Build.CompareTo(other.Build);
    }

    public bool Equals(SemanticVersion other)
    {
        return CompareTo(other) == 0;
    }

    public override bool Equals(object obj)
    {
        return obj is SemanticVersion && Equals((SemanticVersion)obj);
    }

    public override int GetHashCode()
    {
        // Built from the same three fields CompareTo uses, so equal versions hash equally;
        // overflow wraps in the default unchecked context.
        return (Major * 397 ^ Minor) * 397 ^ Build;
    }

    public static bool operator >(SemanticVersion left, SemanticVersion right)
    {
        return left.CompareTo(right) > 0;
    }

    public static bool operator <(SemanticVersion left, SemanticVersion right)
    {
        return left.CompareTo(right) < 0;
    }

    public static bool operator >=(SemanticVersion left, SemanticVersion right)
    {
        return left.CompareTo(right) >= 0;
    }

    public static bool operator <=(SemanticVersion left, SemanticVersion right)
    {
        return left.CompareTo(right) <= 0;
    }

    public static bool operator ==(SemanticVersion left, SemanticVersion right)
    {
        return left.CompareTo(right) == 0;
    }

    public static bool operator !=(SemanticVersion left, SemanticVersion right)
    {
        return left.CompareTo(right) != 0;
    }

    public string FormatVersion()
    {
        // Uses two different separators, unlike ToString, which repeats the first one.
        return Major + StringResources.Lookup(2038892319) + Minor + StringResources.Lookup(2038930410) + Build;
    }

    public static string GetInformationalSuffix()
    {
        object[] customAttributes = typeof(SemanticVersion).Assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), inherit: false);
        string text = ((customAttributes.Length != 0) ? ((AssemblyInformationalVersionAttribute)customAttributes[0]).InformationalVersion : string.Empty);
        // Everything after the first space is the suffix, so "2.1.0 beta 3" gives "beta 3". No
        // attribute, or no space, gives an empty string.
        int num = text.IndexOf(' ');
        if (num >= 0)
        {
            return text.Substring(num + 1).Trim();
        }
        return string.Empty;
    }

    public static string GetDisplayVersion()
    {
        SemanticVersion version = FromAssembly(typeof(SemanticVersion).Assembly);
        string suffix = GetInformationalSuffix();
        // Shows only Major and Minor; the separator and suffix are added only when the suffix is
        // non-empty.
        return version.Major + StringResources.Lookup(2038892319) + version.Minor + ((suffix.Length > 0) ? (StringResources.Lookup(2038903988) + suffix) : string.Empty);
    }

    public static string GetBuildTag()
    {
        return StringResources.Lookup(2038764138) + FromAssembly(typeof(SemanticVersion).Assembly).Build;
    }

    public static string GetFullVersion()
    {
        return GetDisplayVersion() + StringResources.Lookup(2038761829) + GetBuildTag();
    }

    public override string ToString()
    {
        return Major + StringResources.Lookup(2038892319) + Minor + StringResources.Lookup(2038892319) + Build;
    }
}
