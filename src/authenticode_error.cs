/// <summary>
/// Result of NativeTrust.CompareSignatures; zero is success.
/// </summary>
public enum authenticode_error
{
    Success = 0,
    DestinationHasNoCertSubject,
    VerificationFail,
    SourceHasNoCertSubject,
    CertSubjectDiffers
}
