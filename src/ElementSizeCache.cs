/*
 * Computes the byte size of one T once per type through Buffer.ByteLength, which accepts only
 * arrays of primitive types.
 */
using System;

internal sealed class ElementSizeCache<T>
{
    public static readonly int ElementSize = System.Buffer.ByteLength(new T[1]);
}
