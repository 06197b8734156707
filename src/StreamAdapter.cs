/// <summary>
/// Presents an IByteTransformer as a BlockTransformBase by forwarding block size, both block
/// transforms and disposal to it, so disposing the adapter also disposes the wrapped transformer.
/// </summary>
internal sealed class StreamAdapter : BlockTransformBase
{
	private readonly IByteTransformer _transformer;

	public StreamAdapter(IByteTransformer transformer)
	{
		_transformer = transformer;
	}

	public override void Dispose()
	{
		_transformer.Dispose();
	}

	public override int GetBlockSize() => _transformer.BlockSize;

	public override int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
	{
		return _transformer.Compute(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
	}

	public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
	{
		return _transformer.Compute(inputBuffer, inputOffset, inputCount);
	}
}
