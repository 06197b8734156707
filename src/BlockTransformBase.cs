/*
 * Abstract base for byte transforms that work in blocks of a subclass-defined size and return the
 * final block as a new array.
 */
using System;

internal abstract class BlockTransformBase : IDisposable
{
    public abstract int GetBlockSize();

    public abstract int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

    public abstract byte[] TransformFinalBlock(byte[] input, int inputOffset, int count);

    protected BlockTransformBase()
    {
    }

    public virtual void Dispose()
    {
    }
}
