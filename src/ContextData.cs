/*
 * The state that WeakLinks.Context keeps for an InternedString: the stored bytes, whether they
 * are compressed, and whether the value now comes from them rather than from the parent string.
 * SyncRoot guards all three.
 */
sealed class ContextData
{
    public readonly object SyncRoot = new object();

    public byte[] Data;

    public bool IsCompressed;

    public bool IsEncoded;
}
