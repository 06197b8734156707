/*
 * Base of PaddedBlockCipher: holds the block transform, the direction, and the buffer of a block
 * not yet processed. Reset empties the buffer.
 */
internal abstract class TransformBase {
	protected IStreamTransform cipher;

	protected byte[] buffer;

	protected int bufferOffset;

	protected bool forEncryption;

	public abstract void Init(bool encrypting, CipherParameters parameters);

	public abstract int GetOutputSize(int length);

	public abstract int GetInputSize(int length);

	public abstract int ProcessBytes(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);

	public abstract int DoFinal(byte[] output, int outputOffset);

	public virtual int GetBlockSize() {
		return cipher.GetBlockSize();
	}

	public virtual void Reset() {
		global::System.Array.Clear(buffer, 0, buffer.Length);
		bufferOffset = 0;
	}
}
