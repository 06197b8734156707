/*
 * PaddedBlockCipher's padding when none is given: PKCS#7. ProcessBytes(block, offset) fills the
 * block from offset to its end with the count of bytes added and returns that count;
 * ProcessBytes(block) reads the count back from the last byte.
 */
internal sealed class DefaultPaddingScheme : IBufferTransform {
	public int ProcessBytes(byte[] output, int outputOffset) {
		byte count = (byte)(output.Length - outputOffset);
		for (int i = outputOffset; i < output.Length; i++) {
			output[i] = count;
		}
		return count;
	}

	public int ProcessBytes(byte[] output) {
		return output[output.Length - 1];
	}

	public void Reset() {
	}
}
