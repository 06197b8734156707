/// <summary>
/// Holds a status byte, a retry count and a pending StateBase value behind plain getters and
/// setters with no validation, so any value, including null, is stored as given.
/// </summary>
internal sealed class UpdateState
{
    private byte _status;
    private int _retryCount;
    private StateBase _pendingUpdate;

    public byte GetStatus()
    {
        return _status;
    }

    public void SetStatus(byte status)
    {
        _status = status;
    }

    public int GetRetryCount()
    {
        return _retryCount;
    }

    public void SetRetryCount(int retryCount)
    {
        _retryCount = retryCount;
    }

    public StateBase GetPendingUpdate()
    {
        return _pendingUpdate;
    }

    public void SetPendingUpdate(StateBase pendingUpdate)
    {
        _pendingUpdate = pendingUpdate;
    }
}
