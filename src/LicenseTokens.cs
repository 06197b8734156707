/*
 * Verifies and interprets signed licence tokens offline. ParseLicense splits a three-part
 * dot-separated token, checks the header, verifies the RSA signature over the first two parts with
 * a public key chosen by the header, and maps the payload claims onto a ConversionJob. Evaluate
 * then runs fixed checks in order, product, machine binding, covered range, clock skew, end and
 * refresh deadline, returning the first that applies, while ShouldRefresh decides with jitter
 * whether a server refresh is due. Machine binding compares a claim with HashString applied to the
 * machine id.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography;
using System.Text;

public static class LicenseTokens
{
    /// <summary>Time before the refresh deadline from which a token counts as due for refresh.</summary>
    public static readonly TimeSpan RefreshWindow = TimeSpan.FromDays(7);

    /// <summary>Permitted backward clock drift.</summary>
    public static readonly TimeSpan ClockSkewTolerance = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Time claims are whole seconds added to this UTC epoch.
    /// </summary>
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static string GetSeedSuffix() { return 2.ToString() + StringResources.Lookup(2038769104); }

    /// <summary>Encodes un-padded base64url.</summary>
    public static string ToBase64Url(byte[] data)
    {
        // Three bytes give four characters with nothing trimmed; one byte gives two characters
        // once the two pad signs are trimmed.
        return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>Decodes un-padded base64url.</summary>
    public static byte[] FromBase64Url(string text)
    {
        var padded = text.Replace('-', '+').Replace('_', '/');
        // Remainders 2 and 3 get a padding lookup appended, remainder 0 needs none, and remainder
        // 1 cannot come from whole bytes so it is rejected; a 22-character input has remainder 2.
        switch (padded.Length % 4)
        {
            case 2: padded += StringResources.Lookup(2038769097); break;
            case 3: padded += StringResources.Lookup(2038769150); break;
            case 1: throw new FormatException(StringResources.Lookup(2038769142));
        }
        return Convert.FromBase64String(padded);
    }

    /// <summary>
    /// Machine id: a registry value of the local machine, hashed with SHA-256 and prefixed.
    /// </summary>
    public static string GetMachineId()
    {
        string guid = null;
        try
        {
            // The 64-bit registry view is opened explicitly so a 32-bit process reads the same
            // value as a 64-bit one.
            using (var localMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(
                Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            using (var cryptography = localMachine.OpenSubKey(StringResources.Lookup(2038769122)))
            {
                guid = cryptography == null ? null : cryptography.GetValue(StringResources.Lookup(2038770236)) as string;
            }
        }
        catch (Exception) { /* fall through to the constant below */ }

        // A missing key or value, an access error or a blank value all fall back to a constant, so
        // registry problems never make this method throw.
        if (string.IsNullOrWhiteSpace(guid))
        {
            guid = StringResources.Lookup(2038770218);
        }

        using (var sha = SHA256.Create())
        {
            // Trimming and lower-casing before hashing make the id independent of case and
            // surrounding whitespace.
            return StringResources.Lookup(2038770267) + ToHex(sha.ComputeHash(
                Encoding.UTF8.GetBytes(guid.Trim().ToLowerInvariant() + StringResources.Lookup(2038770257))));
        }
    }

    /// <summary>Machine binding value: lowercase hex SHA-256 of a fixed prefix plus the machine id.</summary>
    public static string HashString(string actualMachineId)
    {
        using (var sha = SHA256.Create())
        {
            return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(StringResources.Lookup(2038770245) + actualMachineId)));
        }
    }

    private static string ToHex(byte[] data)
    {
        // Capacity is two characters per byte, so 32 SHA-256 bytes give a 64-character string.
        var hex = new StringBuilder(data.Length * 2);
        foreach (byte b in data)
        {
            hex.Append(b.ToString(StringResources.Lookup(2038910635)));
        }
        return hex.ToString();
    }

    /// <summary>
    /// Verifies the RSA signature of a three-part token and parses its claims; returns null when the
    /// token is malformed or the signature does not verify.
    /// </summary>
    public static ConversionJob ParseLicense(string line)
    {
        try
        {
            // Every failure, including bad base64, bad JSON, a missing required claim or a wrong
            // claim type, ends in the catch below and returns null.
            if (string.IsNullOrWhiteSpace(line))
            {
                return null;
            }

            var compact = line.Trim();
            var parts = compact.Split('.');
            if (parts.Length != 3)
            {
                return null;
            }

            var header = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[0])));
            if ((string)header[StringResources.Lookup(2038770288)] != StringResources.Lookup(2038770278))
            {
                return null;
            }

            RSAParameters key;
            // The key is selected by a header field; an unknown one rejects the token before any
            // signature work.
            if (!PublicKeyProvider.TryGetPublicKey((string)header[StringResources.Lookup(2038770330)], out key))
            {
                return null;
            }

            var signature = FromBase64Url(parts[2]);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(key);
                // The signature covers the ASCII bytes of the first two parts joined by a
                // separator lookup, exactly as they appear in the token, so any re-encoding of
                // either part fails verification.
                if (!rsa.VerifyData(
                    Encoding.ASCII.GetBytes(parts[0] + StringResources.Lookup(2038892319) + parts[1]),
                    CryptoConfig.MapNameToOID(StringResources.Lookup(2038770320)),
                    signature))
                {
                    return null;
                }
            }

            // Claims are read only after verification; Width and Height are elements 0 and 1 of
            // one array claim, Created and Modified are required epoch seconds, and SourcePath
            // keeps the trimmed token.
            var payload = JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            var claims = new ConversionJob
            {
                SourcePath = compact,
                TargetPath = (string)payload[StringResources.Lookup(2038768039)],
                Width = (int)payload[StringResources.Lookup(2038770309)][0],
                Height = (int)payload[StringResources.Lookup(2038770309)][1],
                Title = (string)payload[StringResources.Lookup(2038770358)],
                Author = (string)payload[StringResources.Lookup(2038768075)],
                PageCount = (int)payload[StringResources.Lookup(2038770348)],
                Subject = (string)payload[StringResources.Lookup(2038907450)],
                Keywords = (string)payload[StringResources.Lookup(2038768089)],
                Creator = (string)payload[StringResources.Lookup(2038768065)],
                Producer = (string)payload[StringResources.Lookup(2038768114)],
                Created = Epoch.AddSeconds((long)payload[StringResources.Lookup(2038770336)]),
                Modified = Epoch.AddSeconds((long)payload[StringResources.Lookup(2038770390)]),

                // Optional flag: absent or null reads as false.
                Enabled = HasValue(payload[StringResources.Lookup(2038766641)]) && (bool)payload[StringResources.Lookup(2038766641)]
            };

            // Succeeded stays null when its claim is absent; Started is optional, and when present
            // Completed defaults to Started if its own claim is missing.
            claims.Succeeded = HasValue(payload[StringResources.Lookup(2038770380)]) ? (bool?)(bool)payload[StringResources.Lookup(2038770380)] : null;
            if (HasValue(payload[StringResources.Lookup(2038770369)]))
            {
                claims.Started = Epoch.AddSeconds((long)payload[StringResources.Lookup(2038770369)]);
                claims.Completed = HasValue(payload[StringResources.Lookup(2038770423)])
                    ? Epoch.AddSeconds((long)payload[StringResources.Lookup(2038770423)])
                    : claims.Started;
            }

            return claims;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static bool HasValue(JToken token)
    {
        return token != null && token.Type != JTokenType.Null;
    }

    /// <summary>
    /// Locally verifiable states only, in this order.
    /// </summary>
    public static LicenseStatus Evaluate(string licenseString, string expectedMachineId, DateTime utcNow,
        DateTime? lastServiceContact, out ConversionJob payload)
    {
        // payload keeps the parsed claims even when a later check fails, so callers can still
        // build state from them; it is null only for NotSigned.
        payload = ParseLicense(licenseString);
        if (payload == null)
        {
            return LicenseStatus.NotSigned;
        }

        if (payload.TargetPath != StringResources.Lookup(2038765681))
        {
            return LicenseStatus.WrongProduct;
        }

        if (!string.Equals(payload.Producer, HashString(expectedMachineId), StringComparison.Ordinal))
        {
            return LicenseStatus.WrongPc;
        }

        // The covered range must include 2: Width 1 and Height 3 pass, while Width 3 or Height 1
        // give NotCovered.
        if (2 < payload.Width || 2 > payload.Height)
        {
            return LicenseStatus.NotCovered;
        }

        // With the 10-minute tolerance, a token issued 5 minutes ahead of the local clock passes,
        // but one issued 11 minutes ahead, or a last service contact more than 10 minutes ahead,
        // gives ClockBehind.
        if (utcNow + ClockSkewTolerance < payload.Created
            || (lastServiceContact.HasValue && utcNow + ClockSkewTolerance < lastServiceContact.Value))
        {
            return LicenseStatus.ClockBehind;
        }

        // Ended is checked before the refresh deadline, so an ended token never reports
        // RefreshOverdue.
        if (payload.Started.HasValue && utcNow >= payload.Started.Value)
        {
            return LicenseStatus.Ended;
        }

        if (utcNow >= payload.Modified)
        {
            return LicenseStatus.RefreshOverdue;
        }

        // Modified 5 days ahead gives RefreshSoon; 8 days ahead gives Valid.
        if (payload.Modified - utcNow <= RefreshWindow)
        {
            return LicenseStatus.RefreshSoon;
        }

        return LicenseStatus.Valid;
    }

    /// <summary>
    /// Refresh decision: only for tokens due or overdue for refresh, when there was no successful refresh yet,
    /// the clock went back, or the refresh interval has passed.
    /// </summary>
    public static bool ShouldRefresh(LicenseStatus cachedState, DateTime? lastSuccess, DateTime now, Random random)
    {
        if (cachedState != LicenseStatus.RefreshSoon && cachedState != LicenseStatus.RefreshOverdue)
        {
            return false;
        }

        // No previous success, or a last success later than now, forces an immediate refresh.
        if (!lastSuccess.HasValue || now < lastSuccess.Value)
        {
            return true;
        }

        // Up to 20 percent jitter so installs do not sync at the same instant.
        double baseHours = cachedState == LicenseStatus.RefreshOverdue ? 2 : 24;
        // RefreshOverdue with NextDouble 0.5 gives 2 × 1.1 = 2.2 hours, so a success 2.1 hours ago
        // does not refresh yet; RefreshSoon ranges from 24 to 28.8 hours.
        double hours = baseHours * (1 + ((random ?? new Random()).NextDouble() * 0.2));
        return now - lastSuccess.Value >= TimeSpan.FromHours(hours);
    }

    public static string BuildToken(string subscriptionId, string companyName, string emailId,
        string licenseType, string licenseKey, string machineId)
    {
        // Uses the field names ParseLicense reads, e.g. subscriptionId under the name read into
        // Subject and licenseKey under the one read into Producer, plus the machine id under its
        // own name; only the base64url of the compact JSON is returned, with no signature part.
        var header = new JObject();
        header.Add(StringResources.Lookup(2038768039), StringResources.Lookup(2038765681));
        header.Add(StringResources.Lookup(2038907450), subscriptionId);
        header.Add(StringResources.Lookup(2038768089), companyName);
        header.Add(StringResources.Lookup(2038768075), emailId);
        header.Add(StringResources.Lookup(2038768065), licenseType);
        header.Add(StringResources.Lookup(2038768114), licenseKey);
        header.Add(StringResources.Lookup(2038765112), machineId);

        return ToBase64Url(Encoding.UTF8.GetBytes(header.ToString(Newtonsoft.Json.Formatting.None)));
    }
}
