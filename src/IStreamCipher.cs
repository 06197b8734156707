/*
 * Disposable contract that reads a byte at an index or updates one by reference.
 */
using System;

internal interface IStreamCipher : IDisposable
{


    void TryGetByte(int index, out byte result);

    void UpdateByte(int index, ref byte byteResult);
}
