/*
 * Thrown by PaddedBlockCipher when an output buffer is too short or the input is not a whole
 * number of blocks.
 */
internal sealed class BufferOverflowException : global::System.Exception {
	public BufferOverflowException(string message) : base(message) {
	}
}
