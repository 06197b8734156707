/*
 * Holds a mutable set of cipher-related settings as getter/setter pairs plus one property. Nothing
 * is validated or linked between fields, so each value is stored and returned exactly as given.
 */
using System.Collections.Generic;

public sealed class CipherOptions
{
    private string keyName;
    private string salt;
    private string hint;
    private string source;
    private byte[] rawBytes;
    /// <summary>
    /// Created once and never replaced; GetEntries returns this same instance, so callers add or
    /// remove entries on it directly.
    /// </summary>
    private readonly List<string> entries = new List<string>();
    /// <summary>
    /// Defaults when never set: rounds is 3 and enabled is true, while the string fields and
    /// rawBytes start as null.
    /// </summary>
    private int rounds = 3;
    private bool enabled = true;

    public string GetKeyName()
    {
        return keyName;
    }

    public void SetKeyName(string value)
    {
        keyName = value;
    }

    public string GetSalt()
    {
        return salt;
    }

    public void SetSalt(string value)
    {
        salt = value;
    }

    public string GetHint()
    {
        return hint;
    }

    public void SetHint(string value)
    {
        hint = value;
    }

    public string Source
    {
        get { return source; }
        set { source = value; }
    }

    public List<string> GetEntries()
    {
        return entries;
    }

    public byte[] GetRawBytes()
    {
        // Returns the stored array reference itself, so changes to its contents are seen by every
        // holder.
        return rawBytes;
    }

    public void SetRawBytes(byte[] value)
    {
        rawBytes = value;
    }

    public int GetRounds()
    {
        return rounds;
    }

    public void SetRounds(int value)
    {
        rounds = value;
    }

    public bool IsEnabled()
    {
        return enabled;
    }

    public void SetEnabled(bool value)
    {
        enabled = value;
    }
}
