using System;

/// <summary>
/// Internal contracts for block and buffer transforms and for byte transformers keyed by
/// CipherParameters, plus iteration and flush helpers. Transforms that declare Initialize take the
/// direction flag and the parameters there.
/// </summary>
internal interface IStreamTransform
{
    void Initialize(bool forEncryption, CipherParameters parameters);

    int GetBlockSize();

    int ProcessBlock(byte[] input, int inputOffset, byte[] output, int outputOffset);
}

internal interface IBufferTransform
{
    int ProcessBytes(byte[] output, int outputOffset);

    int ProcessBytes(byte[] output);

    void Reset();
}

/// <summary>
/// Process and Compute overloads come in matching shapes: length only, whole array, array slice,
/// and variants that write into a caller's output array at an offset.
/// </summary>
internal interface IByteTransformer : IDisposable
{
    void Initialize(bool forEncryption, CipherParameters parameters);

    int BlockSize { get; }

    int Process(int length);

    int Compute(int length);

    byte[] Process(byte[] input);

    byte[] Process(byte[] input, int inputOffset, int length);

    int Process(byte[] input, byte[] output, int outputOffset);

    int Process(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);

    byte[] Compute(byte[] input);

    byte[] Compute(byte[] input, int inputOffset, int length);

    int Process(byte[] output, int outputOffset);

    int Compute(byte[] input, byte[] output, int outputOffset);

    int Compute(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);
}

internal interface IReaderProvider
{
    IIterationState GetReader();
}

/// <summary>
/// Paired with IReaderProvider: GetReader hands out the state, and Release ends its use.
/// </summary>
internal interface IIterationState
{
    bool HasCurrent();

    object GetCurrentValue();

    void Release();
}

internal interface IResettable
{
    void Flush();
}

/// <summary>
/// Marker for whatever a transform's Initialize takes: keys, and wrappers such as SegmentedSource.
/// </summary>
internal interface CipherParameters
{
}
