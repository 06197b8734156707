/*
 * Keeps a string reachable through weak references, with one cached link set per string instance.
 * GetString returns the live string while the owner reference still holds it. Otherwise, under
 * SyncRoot, it recovers the value from the linked context. The value comes either from stored
 * bytes passed to TextCodec.DecodeText, or from a copy of the parent string, whose original is
 * handed to TextCodec.ZeroString. The result is then registered again through SetString.
 */
using System;
using System.Runtime.CompilerServices;

public struct InternedString
{
    private WeakLinks links;

    public InternedString(string value)
    {
        links = TextCodec.CreateBundle(value);
    }
    /// <summary>
    /// ConditionalWeakTable keys by reference identity and lets an entry die with its key string.
    /// Two equal strings that are different instances therefore get separate entries.
    /// </summary>
    private static readonly ConditionalWeakTable<string, kh> Cache = new ConditionalWeakTable<string, kh>();
    private static readonly object SyncRoot = new object();

    /// <summary>
    /// A null links field counts as a hit with a null value, so a default or reset instance returns
    /// null from GetString.
    /// </summary>
    private bool TryGetCached(out string value)
    {
        value = null;
        WeakLinks current = links;
        if (current == null)
        {
            return true;
        }

        value = current.OwnerRef?.Target as string;
        if (value != null)
        {
            return true;
        }
        return false;
    }

    public string GetString()
    {
        if (TryGetCached(out var value))
        {
            return value;
        }

        // The second check under SyncRoot picks up a value that another thread restored while this
        // one waited.
        lock (SyncRoot)
        {
            if (TryGetCached(out value))
            {
                return value;
            }

            ContextData context = links.Context;
            byte[] data;
            bool flag;
            // When IsEncoded is already set, Data must be present or the call throws. Otherwise the parent
            // string must still be alive, and it is copied. Setting IsEncoded afterward makes later
            // recoveries take the data path.
            lock (context.SyncRoot)
            {
                data = context.Data;
                flag = context.IsCompressed;
                if (context.IsEncoded)
                {
                    if (data == null)
                    {
                        throw new Exception(StringResources.Lookup(2038893060));
                    }
                }
                else
                {
                    string parent = links.ParentRef?.Target as string;
                    if (parent == null)
                    {
                        throw new Exception(StringResources.Lookup(2038893129));
                    }

                    value = string.Copy(parent);
                    TextCodec.ZeroString(parent);
                }

                context.IsEncoded = true;
            }

            // The value is decoded from the captured data only when the parent path did not supply
            // one.
            if (value == null)
            {
                value = TextCodec.DecodeText(data, flag);
            }
            SetString(value);
        }

        return value;
    }
    /// <summary>
    /// Because this is a struct, SetString and Reset change only this copy's links; other copies
    /// keep theirs.
    /// </summary>
    public void SetString(string value)
    {
        lock (SyncRoot)
        {
            if (value == null)
            {
                links = null;
                return;
            }

            if (!Cache.TryGetValue(value, out var entry))
            {
                // The owner reference is a short weak reference, and the parent reference is
                // created with trackResurrection set to true.
                var created = new WeakLinks
                {
                    Context = new ContextData(),
                    OwnerRef = new WeakReference(value),
                    ParentRef = new WeakReference(value, true)
                };
                entry = new kh(value, created, created.Context);
                Cache.Add(value, entry);
            }

            links = entry.bnv;
        }
    }

    public void Reset()
    {
        SetString((string)null);
    }
}
