/// <summary>
/// Buffers input into block-sized chunks, runs them through a block cipher, adds padding when
/// encrypting and strips it when decrypting; Init must be called before any processing.
/// ProcessBytes enciphers a buffered block only once more input follows it, so the final full block
/// stays buffered for DoFinal. GetOutputSize adds a padding block when encrypting input that fills
/// whole blocks: with 16-byte blocks, 32 bytes give 48. When decrypting, DoFinal requires exactly
/// one full buffered block, deciphers it in place, and subtracts the pad length reported by the
/// padding scheme.
/// </summary>
internal sealed class PaddedBlockCipher : TransformBase {
	private readonly IBufferTransform padding;

	public PaddedBlockCipher(IStreamTransform blockCipher, IBufferTransform paddingScheme) {
		cipher = blockCipher;
		padding = paddingScheme;
		buffer = new byte[blockCipher.GetBlockSize()];
		bufferOffset = 0;
	}

	public PaddedBlockCipher(IStreamTransform blockCipher) : this(blockCipher, new DefaultPaddingScheme()) {
	}

	public override void Init(bool encrypting, CipherParameters parameters) {
		forEncryption = encrypting;
		Reset();
		padding.Reset();
		cipher.Initialize(encrypting, parameters);
	}

	public override int GetOutputSize(int length) {
		int total = length + bufferOffset;
		int leftOver = total % buffer.Length;
		if (leftOver == 0) {
			if (forEncryption) {
				return total + buffer.Length;
			}
			return total;
		}
		return total - leftOver + buffer.Length;
	}

	public override int GetInputSize(int length) {
		int total = length + bufferOffset;
		int leftOver = total % buffer.Length;
		if (leftOver == 0) {
			return total - buffer.Length;
		}
		return total - leftOver;
	}

	public override int ProcessBytes(byte[] input, int inputOffset, int length, byte[] output, int outputOffset) {
		if (length < 0) {
			throw new global::System.ArgumentException(StringResources.Lookup(2038891852));
		}
		int blockSize = GetBlockSize();
		int outputLength = GetInputSize(length);
		if (outputLength > 0 && outputOffset + outputLength > output.Length) {
			throw new BufferOverflowException(StringResources.Lookup(2038891769));
		}
		int resultLength = 0;
		int gapLength = buffer.Length - bufferOffset;
		if (length > gapLength) {
			global::System.Array.Copy(input, inputOffset, buffer, bufferOffset, gapLength);
			resultLength += cipher.ProcessBlock(buffer, 0, output, outputOffset);
			bufferOffset = 0;
			length -= gapLength;
			inputOffset += gapLength;
			while (length > buffer.Length) {
				resultLength += cipher.ProcessBlock(input, inputOffset, output, outputOffset + resultLength);
				length -= blockSize;
				inputOffset += blockSize;
			}
		}
		global::System.Array.Copy(input, inputOffset, buffer, bufferOffset, length);
		bufferOffset += length;
		return resultLength;
	}

	public override int DoFinal(byte[] output, int outputOffset) {
		int blockSize = cipher.GetBlockSize();
		int resultLength = 0;
		if (forEncryption) {
			if (bufferOffset == blockSize) {
				if (outputOffset + 2 * blockSize > output.Length) {
					Reset();
					throw new BufferOverflowException(StringResources.Lookup(2038891769));
				}
				resultLength = cipher.ProcessBlock(buffer, 0, output, outputOffset);
				bufferOffset = 0;
			}
			padding.ProcessBytes(buffer, bufferOffset);
			resultLength += cipher.ProcessBlock(buffer, 0, output, outputOffset + resultLength);
			Reset();
		} else {
			if (bufferOffset == blockSize) {
				resultLength = cipher.ProcessBlock(buffer, 0, buffer, 0);
				bufferOffset = 0;
			} else {
				Reset();
				throw new BufferOverflowException(StringResources.Lookup(2038891874));
			}
			try {
				resultLength -= padding.ProcessBytes(buffer);
				global::System.Array.Copy(buffer, 0, output, outputOffset, resultLength);
			} finally {
				Reset();
			}
		}
		return resultLength;
	}
}
