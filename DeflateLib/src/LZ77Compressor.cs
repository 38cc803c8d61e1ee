/*
 * The default compressor: greedy LZ77 over hash chains. It finds repeats of 3 to 258 bytes within
 * the last 32768 bytes, which include the preset dictionary and the blocks written before.
 */
using System;

namespace DeflateLib {
	internal class LZ77CompressorFactory : CompressorFactory {
		public override ICompressor CreateCompressor() {
			return new LZ77Compressor();
		}
	}

	internal class LZ77Compressor : ICompressor {
		private const int MinMatch = 3;
		private const int HashSize = 1 << 15;
		/// <summary>
		/// How many earlier places with the same hash are tried for each position
		/// </summary>
		private const int MaxChain = 128;
		/// <summary>
		/// The bytes that later blocks may refer back to, at most a window of them
		/// </summary>
		private byte[] history = new byte[0];

		public void Initialize(byte[] data, int index, int length) {
			byte[] all = this.Join(data, index, length);
			this.Remember(all);
		}

		public CompressedData Compress(byte[] data, int index, int length) {
			CompressedData cd = new CompressedData();
			byte[] all = this.Join(data, index, length);
			int[] head = new int[HashSize];
			int[] previous = new int[all.Length];
			for (int i = 0; i < head.Length; i++)
				head[i] = -1;

			int start = this.history.Length;
			for (int i = 0; i < start; i++)
				Insert(all, i, head, previous);

			int pos = start;
			while (pos < all.Length) {
				int bestLength = 0, bestDistance = 0;
				int maxLength = Math.Min(DeflateUtils.MaxLength, all.Length - pos);
				if (maxLength >= MinMatch) {
					int candidate = head[Hash(all, pos)];
					for (int chain = 0; candidate >= 0 && pos - candidate <= DeflateUtils.MaxDistance && chain < MaxChain; chain++) {
						int len = 0;
						while (len < maxLength && all[candidate + len] == all[pos + len])
							len++;
						if (len > bestLength) {
							bestLength = len;
							bestDistance = pos - candidate;
							if (len == maxLength)
								break;
						}
						candidate = previous[candidate];
					}
				}
				if (bestLength >= MinMatch) {
					cd.WriteDistanceLength(bestDistance, bestLength);
					for (int i = 0; i < bestLength; i++)
						Insert(all, pos + i, head, previous);
					pos += bestLength;
				} else {
					cd.WriteByte(all[pos]);
					Insert(all, pos, head, previous);
					pos++;
				}
			}
			this.Remember(all);
			return cd;
		}

		private byte[] Join(byte[] data, int index, int length) {
			byte[] all = new byte[this.history.Length + length];
			Array.Copy(this.history, all, this.history.Length);
			Array.Copy(data, index, all, this.history.Length, length);
			return all;
		}

		private void Remember(byte[] all) {
			int keep = Math.Min(all.Length, DeflateUtils.MaxDistance);
			this.history = new byte[keep];
			Array.Copy(all, all.Length - keep, this.history, 0, keep);
		}

		private static int Hash(byte[] data, int pos) {
			return ((data[pos] << 10) ^ (data[pos + 1] << 5) ^ data[pos + 2]) & (HashSize - 1);
		}

		private static void Insert(byte[] data, int pos, int[] head, int[] previous) {
			if (pos + MinMatch > data.Length)
				return;
			int hash = Hash(data, pos);
			previous[pos] = head[hash];
			head[hash] = pos;
		}
	}
}
