/// <summary>
/// Why an update download failed, carried by ProcessingException.Kind.
/// </summary>
public enum ErrorKind
{
    DownloadFailed,
    Sha256Mismatch,
    Cancelled,
    FileNotFound
}
