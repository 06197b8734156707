/*
 * Mutable holder for a license's status, data, key, expiry and a verified flag, with two derived
 * checks. A state counts as unlicensed when its status is ActionKind.None. It counts as invalid
 * only when it is also unlicensed and LicenseUtil.IsValid rejects its license data.
 */
using System;
using ObroTra.Utils.Licensing;

public sealed class LicenseState
{

    ActionKind status;
    LicenseData licenseData;
    string licenseKey;
    DateTime? expiry;
    bool isVerified;

    public ActionKind GetStatus()
    {
        return this.status;
    }

    public void SetStatus(ActionKind a)
    {
        this.status = a;
    }

    public LicenseData GetLicenseData()
    {
        return this.licenseData;
    }

    public void SetLicenseData(LicenseData a)
    {
        this.licenseData = a;
    }

    public string GetLicenseKey()
    {
        return this.licenseKey;
    }

    public void SetLicenseKey(string a)
    {
        this.licenseKey = a;
    }

    public DateTime? GetExpiry()
    {
        return this.expiry;
    }

    public void SetExpiry(DateTime? a)
    {
        this.expiry = a;
    }

    public bool GetIsVerified()
    {
        return this.isVerified;
    }

    public void SetIsVerified(bool a)
    {
        this.isVerified = a;
    }

    public bool IsUnlicensed()
    {
        return this.GetStatus() == ActionKind.None;
    }

    public bool IsLicenseInvalid()
    {
        // A state with any status other than None is never reported invalid here, whatever its
        // data.
        return this.IsUnlicensed() && !(LicenseUtil.IsValid(this.GetLicenseData()));
    }

}
