/*
 * What the Encoder asks of a compressor: a preset history, then each block turned into CompressedData.
 */
namespace DeflateLib {
	public interface ICompressor {
		/// <summary>
		/// Presets the history that later blocks may refer back to.
		/// </summary>
		void Initialize(byte[] data, int index, int length);
		/// <summary>
		/// Turns <paramref name="length"/> bytes into literals and distance/length pairs.
		/// </summary>
		CompressedData Compress(byte[] data, int index, int length);
	}
}
