/*
 * Writes a Deflate bit stream: bits fill each byte from its lowest bit, and every byte is written
 * to the stream as soon as it is full.
 */
using System;
using System.IO;

namespace DeflateLib {
	internal sealed class BitWriter {
		private Stream output;
		/// <summary>
		/// The bits of the byte being filled, and how many of them are set
		/// </summary>
		private int current;
		private int count;

		public BitWriter(Stream output) {
			this.output = output;
		}
		/// <summary>
		/// How many bits are left before the next byte boundary (0 when aligned)
		/// </summary>
		public int BitsToAligment { get { return (8 - this.count) & 7; } }

		public void WriteBit(bool bit) {
			if (bit)
				this.current |= 1 << this.count;
			if (++this.count == 8) {
				this.output.WriteByte((byte)this.current);
				this.current = 0;
				this.count = 0;
			}
		}
		/// <summary>
		/// Writes the <paramref name="count"/> low bits of <paramref name="value"/>, lowest first.
		/// </summary>
		public void WriteLSB(int value, int count) {
			for (int i = 0; i < count; i++)
				this.WriteBit(((value >> i) & 1) != 0);
		}
		/// <summary>
		/// Writes a Huffman code of <paramref name="length"/> bits, highest first.
		/// </summary>
		public void WriteMSB(int code, int length) {
			for (int i = length - 1; i >= 0; i--)
				this.WriteBit(((code >> i) & 1) != 0);
		}
		/// <summary>
		/// Pads the byte being filled with zero bits and writes it.
		/// </summary>
		public void Align() {
			if (this.count > 0)
				this.WriteLSB(0, this.BitsToAligment);
		}
	}
}
