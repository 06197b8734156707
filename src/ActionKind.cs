/// <summary>
/// Licence status held by LicenseState; None is the status with no licence issue to report.
/// </summary>
public enum ActionKind
{
    None,
    Unlocked,
    Locked,
    RefreshRequired,
    ArchiveExpired,
    WrongMachine,
    NotCovered,
    ClockSkew,
    Revoked,
    InvalidLicense,
    NoLicense,
    CorruptedLicense,
    TrialExpired,
    ProEditionApplicationExpired,
    SubscriptionExpired,
    ObroTraNotInstalled,
    IncorrectPackageID,
    VerificationFailed
}
