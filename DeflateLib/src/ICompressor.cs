/*
 * What the Encoder asks of a compressor: history to keep, then each block turned into CompressedData.
 */
namespace DeflateLib {
	public interface ICompressor {
		/// <summary>
		/// Adds to the history that later blocks may refer back to: a preset dictionary or bytes copied as a stored block.
		/// </summary>
		void Initialize(byte[] data, int index, int length);
		/// <summary>
		/// Turns <paramref name="length"/> bytes into literals and distance/length pairs.
		/// </summary>
		CompressedData Compress(byte[] data, int index, int length);
	}
}
