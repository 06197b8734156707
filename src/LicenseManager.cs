/*
 * Decides whether the product may run by checking a cached signed token first and, when none is
 * usable, older licence data against a grace period. GetLicense reads the cached entry from store,
 * verifies it with LicenseTokens.Evaluate and, when a refresh is due, calls RefreshOnline, which
 * contacts transport and maps the server's verdict onto a LicenseState. TryActivate stores a newly
 * entered token only after it verifies locally, and ReleaseLicense clears the cache. Clock,
 * machine id, transport and legacy data are injected delegates, so each decision reads them fresh.
 */
using ObroTra.Utils.Licensing;
using log4net;
using System;
using System.IO;

/// <summary>
/// Offline verifier, cache refresh logic and activate/remove flow for the signed licence.
/// </summary>
internal sealed class LicenseManager
{
    private static readonly ILog Log = LogManager.GetLogger(StringResources.Lookup(2038765626));

    private readonly jy store;
    private readonly Func<string> machineIdProvider;
    private readonly Func<DateTime> clock;
    private readonly IFileConverter transport;
    private readonly Func<LicenseData> legacyData;
    private readonly Random random;

    /// <summary>Grace period for legacy licence data that the server has not confirmed.</summary>
    public static readonly TimeSpan TrialLength = TimeSpan.FromDays(30);

    /// <summary>Minimum time between two server checks of legacy licence data.</summary>
    public static readonly TimeSpan RecheckInterval = TimeSpan.FromHours(1);

    public LicenseManager(jy activationLicense, Func<string> machineId, Func<DateTime> utcNow,
        IFileConverter transport, Func<LicenseData> legacyData, Random random = null)
    {
        this.store = activationLicense;
        this.machineIdProvider = machineId;
        this.clock = utcNow;
        this.transport = transport;
        this.legacyData = legacyData;
        // Random is only used by LicenseTokens.ShouldRefresh to jitter refresh intervals; when
        // none is passed a default instance is created.
        this.random = random ?? new Random();
    }

    public jy GetStore()
    {
        return store;
    }

    /// <summary>Production verifier: real cache, real machine id, real transport, real clock.</summary>
    public static LicenseManager CreateDefault()
    {
        // No Random is passed here, so refresh jitter uses the default instance from the
        // constructor.
        return new LicenseManager(new jy(GetStoragePath()), LicenseTokens.GetMachineId, () => DateTime.UtcNow, new ResourceFactory(), LicenseUtil.LoadLicense);
    }

    public static string GetStoragePath()
    {
        // The roaming application data folder plus two fixed segments; CreateDefault hands the
        // result to the jy constructor.
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            StringResources.Lookup(2038909646),
            StringResources.Lookup(2038766750)
        );
    }

    /// <summary>Maps a verified signed payload onto the existing LicenseData view.</summary>
    internal static LicenseData BuildLicenseData(ConversionJob payload, string machineId)
    {
        string subRef = null;
        string pDateStr = null;

        // When the key begins with the lookup prefix, the text from index 4 up to the next
        // underscore becomes subRef and the rest becomes key; the first eight characters of what
        // remains become pDateStr.
        string key = payload.Creator ?? string.Empty;
        if (key.StartsWith(StringResources.Lookup(2038767561)))
        {
            // The search starts at index 4, so the prefix is treated as four characters; if the
            // second underscore is at index 9, subRef is indexes 4 to 8 and key continues from
            // index 10. second > 4 rejects an empty segment, and a missing underscore (-1) leaves
            // key untouched.
            int second = key.IndexOf('_', 4);
            if (second > 4)
            {
                subRef = key.Substring(4, second - 4);
                key = key.Substring(second + 1);
            }
        }

        // Keys shorter than eight characters leave pDateStr null.
        if (key.Length >= 8)
        {
            pDateStr = key.Substring(0, 8);
        }

        // m_licenseKey keeps the unsplit payload.Creator; a missing Completed claim becomes
        // DateTime.MinValue, otherwise it is converted to local time.
        return new LicenseData
        {
            m_emailID = payload.Subject,
            m_companyName = payload.Keywords,
            m_licenseType = payload.Author,
            m_licenseKey = payload.Creator,
            m_subRef = subRef,
            m_pDateStr = pDateStr,
            m_machineId = machineId,
            m_subscriptionExpirationTime = payload.Completed.HasValue
                ? payload.Completed.Value.ToLocalTime()
                : DateTime.MinValue,
            m_signedTrial = payload.Enabled
        };
    }

    /// <summary>
    /// Decides the current unlock state from the cached signed licence, refreshing it online when due,
    /// or from the legacy licence data when no signed licence is cached.
    /// </summary>
    public LicenseState GetLicense()
    {
        // Any exception in the decision, including from the delegates or the transport calls,
        // yields a Locked state instead of propagating.
        try
        {
            var now = clock();
            var machineId = machineIdProvider();
            // bng is passed as the cached token text, bnh as the last service contact and bni as
            // the last successful refresh time; a null bng skips straight to the legacy path.
            var current = store.eya();
            if (current.bng != null)
            {
                ConversionJob payload;
                var verified = LicenseTokens.Evaluate(current.bng, machineId, now, current.bnh, out payload);

                switch (verified)
                {
                    case LicenseStatus.Valid:
                        // Called with false here and with true after every server call in
                        // RefreshOnline.
                        store.bnf(now, false);
                        return UnlockedState(payload, machineId);

                    case LicenseStatus.RefreshSoon:
                        // RefreshSoon still unlocks: a refresh is tried only once the jittered
                        // 24-hour interval since bni has passed, and if it yields neither State
                        // nor Payload the still-valid cached payload is used.
                        if (LicenseTokens.ShouldRefresh(verified, current.bni, now, random))
                        {
                            var refreshed = RefreshOnline(current.bng, machineId, now);
                            if (refreshed.State != null) return refreshed.State;
                            if (refreshed.Payload != null) return UnlockedState(refreshed.Payload, machineId);
                        }
                        else
                            store.bnf(now, false);

                        return UnlockedState(payload, machineId);

                    case LicenseStatus.RefreshOverdue:
                    case LicenseStatus.Ended:
                        // RefreshOverdue is passed even for Ended because ShouldRefresh returns
                        // false for Ended; this makes ended tokens retry on the jittered 2-hour
                        // interval.
                        if (LicenseTokens.ShouldRefresh(LicenseStatus.RefreshOverdue, current.bni, now, random))
                        {
                            var last = RefreshOnline(current.bng, machineId, now);
                            if (last.State != null) return last.State;
                            if (last.Payload != null) return UnlockedState(last.Payload, machineId);
                        }
                        else
                            store.bnf(now, false);

                        // Reached when no refresh ran or it yielded nothing: overdue tokens ask
                        // for a refresh, ended ones report the Completed time as expiry.
                        if (verified != LicenseStatus.Ended)
                        {
                            return CreateState(ActionKind.RefreshRequired, BuildLicenseData(payload, machineId));
                        }

                        var ended = CreateState(ActionKind.ArchiveExpired, BuildLicenseData(payload, machineId));
                        ended.SetExpiry(payload.Completed);
                        return ended;

                    // These outcomes need no server call; they map straight to a state carrying
                    // the parsed claims.
                    case LicenseStatus.WrongPc:
                        return CreateState(ActionKind.WrongMachine, BuildLicenseData(payload, machineId));

                    case LicenseStatus.NotCovered:
                        return CreateState(ActionKind.NotCovered, BuildLicenseData(payload, machineId));

                    case LicenseStatus.ClockBehind:
                        return CreateState(ActionKind.ClockSkew, BuildLicenseData(payload, machineId));

                    // NotSigned, WrongProduct and any other status are logged and fall through to
                    // the legacy evaluation below.
                    default:
                        Log.Warn(StringResources.Lookup(2038766733) + verified.ToString() + StringResources.Lookup(2038766799));
                        break;
                }
            }

            return EvaluateLegacy(current, machineId, now);
        }
        catch (Exception ex)
        {
            Log.Error(StringResources.Lookup(2038766838), ex);
            var locked = new LicenseState();
            locked.SetStatus(ActionKind.Locked);
            return locked;
        }
    }

    private static LicenseState UnlockedState(ConversionJob payload, string machineId)
    {
        return CreateState(ActionKind.Unlocked, BuildLicenseData(payload, machineId));
    }

    private static LicenseState CreateState(ActionKind status, LicenseData data)
    {
        var state = new LicenseState();
        state.SetStatus(status);
        state.SetLicenseData(data);
        return state;
    }

    /// <summary>
    /// Returns a ValidationOutcome in which State is a final answer, Payload is a freshly verified
    /// token to unlock with, and both null tell the caller to fall back to the cached token.
    /// </summary>
    private ValidationOutcome RefreshOnline(string line, string machineId, DateTime now)
    {
        var outcome = this.transport.ConvertFile(line, machineId);
        // Called before the response is examined, so it runs for failed and successful calls
        // alike.
        store.bnf(now, true);

        if (!outcome.HasBody())
        {
            Log.Warn(StringResources.Lookup(2038766868) + outcome.Body);
            return new ValidationOutcome();
        }

        if (outcome.IsActive)
        {
            // A server-issued token must still pass signature, product and machine checks before
            // store.bnf(outcome.Title, now) keeps it.
            var verified = FindSignedLicense(outcome.Title, machineId);
            if (verified != null)
            {
                store.bnf(outcome.Title, now);
                return new ValidationOutcome { Payload = verified };
            }
            Log.Warn(StringResources.Lookup(2038766903));
            return new ValidationOutcome();
        }

        ConversionJob cached;
        // The status is ignored; Evaluate only recovers the cached claims, which are null only
        // when the cached text fails to parse or verify.
        LicenseTokens.Evaluate(line, machineId, now, null, out cached);
        var data = cached == null ? null : BuildLicenseData(cached, machineId);

        string verdict = outcome.Author;
        // Verdicts are compared by exact ordinal equality; the last three also clear the cache
        // through store.eyb(), and an unrecognised verdict returns an empty outcome.
        if (verdict == StringResources.Lookup(2038767427))
        {
            var expired = CreateState(ActionKind.ArchiveExpired, data);
            expired.SetExpiry(outcome.Timestamp);
            return new ValidationOutcome { State = expired };
        }
        if (verdict == StringResources.Lookup(2038767465))
        {
            var notCovered = CreateState(ActionKind.NotCovered, data);
            notCovered.SetLicenseKey(outcome.Category);
            return new ValidationOutcome { State = notCovered };
        }
        if (verdict == StringResources.Lookup(2038767479))
        {
            store.eyb();
            return new ValidationOutcome { State = CreateState(ActionKind.Revoked, data) };
        }
        if (verdict == StringResources.Lookup(2038767276))
        {
            store.eyb();
            return new ValidationOutcome { State = CreateState(ActionKind.InvalidLicense, data) };
        }
        if (verdict == StringResources.Lookup(2038766963))
        {
            store.eyb();
            return new ValidationOutcome { State = CreateState(ActionKind.Revoked, data) };
        }

        return new ValidationOutcome();
    }

    /// <summary>
    /// Checks signature, product and machine binding only; dates and the covered range are not
    /// examined here.
    /// </summary>
    internal static ConversionJob FindSignedLicense(string line, string machineId)
    {
        var payload = LicenseTokens.ParseLicense(line);
        if (payload == null || payload.TargetPath != StringResources.Lookup(2038765681))
        {
            return null;
        }

        if (!string.Equals(payload.Producer, LicenseTokens.HashString(machineId), StringComparison.Ordinal))
        {
            return null;
        }

        return payload;
    }

    private LicenseState EvaluateLegacy(jy.jz current, string machineId, DateTime now)
    {
        var data = legacyData();
        // Email, key and type are mandatory; a missing one, or no legacy data at all, locks the
        // product without contacting the server.
        if (data == null || string.IsNullOrEmpty(data.m_emailID) || string.IsNullOrEmpty(data.m_licenseKey)
            || string.IsNullOrEmpty(data.m_licenseType))
        {
            var locked = new LicenseState();
            locked.SetStatus(ActionKind.Locked);
            return locked;
        }

        // The stored bnh counts as the grace start only when no signed token is cached; otherwise
        // firstSeen starts null and becomes now when the server is contacted.
        DateTime? firstSeen = current.bng != null ? null : current.bnh;

        // The server is checked when no check is recorded, when the clock has moved before the
        // last check, or once RecheckInterval has passed: a check at 10:00 is repeated at 11:00
        // but not at 10:59.
        if (!current.bni.HasValue || now < current.bni.Value || now - current.bni.Value >= RecheckInterval)
        {
            var outcome = transport.ConvertFile(data.m_emailID, data.m_companyName ?? string.Empty,
                data.m_licenseType, data.m_licenseKey, machineId);
            if (outcome.HasBody())
            {
                if (outcome.IsActive)
                {
                    var verified = FindSignedLicense(outcome.Title, machineId);
                    if (verified != null)
                    {
                        store.bnf(outcome.Title, now);
                        Log.Info(StringResources.Lookup(2038766947));
                        return UnlockedState(verified, machineId);
                    }
                    Log.Warn(StringResources.Lookup(2038767008));
                }
                else
                {
                    // A definite non-active answer ends evaluation without touching the grace
                    // period.
                    return MapServerVerdict(outcome, data);
                }
            }
            else
            {
                Log.Warn(StringResources.Lookup(2038768156) + outcome.Body);
            }

            // Reached on a missing body or an unusable active token; the entry keeps any existing
            // first-seen time and stamps this check.
            store.bnf(new jy.jz { bnh = firstSeen ?? now, bni = now });
            firstSeen = firstSeen ?? now;
        }

        // Thirty days after first seen, e.g. first seen 31 days ago, the state becomes
        // RefreshRequired; a null firstSeen never expires here.
        if (firstSeen.HasValue && now - firstSeen.Value >= TrialLength)
        {
            return CreateState(ActionKind.RefreshRequired, data);
        }

        var unlocked = CreateState(ActionKind.Unlocked, data);
        unlocked.SetIsVerified(true);
        return unlocked;
    }

    /// <summary>
    /// Unlike the mapping in RefreshOnline, this never clears the cache, and any other verdict
    /// yields Locked instead of an empty result.
    /// </summary>
    private static LicenseState MapServerVerdict(ConversionRecord outcome, LicenseData data)
    {
        string verdict = outcome.Author;
        if (verdict == StringResources.Lookup(2038767465))
        {
            var notCovered = CreateState(ActionKind.NotCovered, data);
            notCovered.SetLicenseKey(outcome.Category);
            return notCovered;
        }
        if (verdict == StringResources.Lookup(2038767427))
        {
            var expired = CreateState(ActionKind.ArchiveExpired, data);
            expired.SetExpiry(outcome.Timestamp);
            return expired;
        }
        if (verdict == StringResources.Lookup(2038767479))
        {
            return CreateState(ActionKind.Revoked, data);
        }
        if (verdict == StringResources.Lookup(2038767276))
        {
            return CreateState(ActionKind.InvalidLicense, data);
        }
        return CreateState(ActionKind.Locked, data);
    }

    public bool TryActivate(string licenseString, out string error)
    {
        // Null is treated as empty and the text trimmed; Evaluate runs with no last-contact time,
        // so only the token's own issue time is checked for clock skew.
        var sanitized = (licenseString ?? string.Empty).Trim();
        var machineId = machineIdProvider();
        ConversionJob payload;
        var status = LicenseTokens.Evaluate(sanitized, machineId, clock(), null, out payload);
        switch (status)
        {
            // Only a currently usable token is stored; RefreshOverdue and NotSigned take the
            // default error.
            case LicenseStatus.Valid:
            case LicenseStatus.RefreshSoon:
                store.bnf(sanitized, clock());
                error = null;
                return true;
            case LicenseStatus.WrongPc:
                error = StringResources.Lookup(2038768187);
                return false;
            case LicenseStatus.WrongProduct:
                error = StringResources.Lookup(2038768202);
                return false;
            case LicenseStatus.NotCovered:
                error = StringResources.Lookup(2038768284);
                return false;
            case LicenseStatus.Ended:
                error = StringResources.Lookup(2038768305);
                return false;
            case LicenseStatus.ClockBehind:
                error = StringResources.Lookup(2038768334);
                return false;
            default:
                error = StringResources.Lookup(2038768415);
                return false;
        }
    }

    /// <summary>
    /// Remove-activation flow: notifies the server best-effort, then always clears the local activation cache.
    /// </summary>
    public void ReleaseLicense()
    {
        try
        {
            var current = store.eya();
            if (current.bng != null)
            {
                transport.ConvertFileTo(current.bng, machineIdProvider());
            }
        }
        catch (Exception ex)
        {
            Log.Warn(StringResources.Lookup(2038768428) + ex.Message);
        }
        store.eyb();
    }

    /// <summary>
    /// Both fields null means the refresh gave no usable answer.
    /// </summary>
    private sealed class ValidationOutcome
    {
        public ConversionJob Payload;
        public LicenseState State;
    }
}
