/*
 * Reads a Deflate bit stream one byte at a time, taking each byte's bits from its lowest, so the
 * stream never stands further than the byte being read. Push and Pop keep one snapshot of the
 * reader's own state; the caller restores the stream's position itself.
 */
using System;
using System.IO;

namespace DeflateLib {
	internal sealed class BitReader {
		private Stream input;
		/// <summary>
		/// The byte being read and how many of its bits are still unread
		/// </summary>
		private int current;
		private int count;
		private long position;

		private int pushedCurrent;
		private int pushedCount;
		private long pushedPosition;

		public BitReader(Stream input) {
			this.input = input;
		}
		/// <summary>
		/// The number of bits read so far
		/// </summary>
		public long CurrentPosition { get { return this.position; } }

		public bool ReadBit() {
			if (this.count == 0) {
				this.current = this.ReadByte();
				this.count = 8;
			}
			bool bit = (this.current & 1) != 0;
			this.current >>= 1;
			this.count--;
			this.position++;
			return bit;
		}
		/// <summary>
		/// Reads <paramref name="count"/> bits, the first one read being the lowest.
		/// </summary>
		public int ReadLSB(int count) {
			int result = 0;
			for (int i = 0; i < count; i++) {
				if (this.ReadBit())
					result |= 1 << i;
			}
			return result;
		}
		/// <summary>
		/// Skips the unread bits of the current byte.
		/// </summary>
		public void Align() {
			this.position += this.count;
			this.count = 0;
		}
		public void GetBytes(byte[] data, int offset, int count) {
			if (this.count > 0) {
				for (int i = 0; i < count; i++)
					data[offset + i] = (byte)this.ReadLSB(8);
				return;
			}
			while (count > 0) {
				int read = this.input.Read(data, offset, count);
				if (read <= 0)
					throw new EndOfStreamException("The Deflate data ended too soon");
				offset += read;
				count -= read;
				this.position += read * 8L;
			}
		}
		public void Push() {
			this.pushedCurrent = this.current;
			this.pushedCount = this.count;
			this.pushedPosition = this.position;
		}
		public void Pop() {
			this.current = this.pushedCurrent;
			this.count = this.pushedCount;
			this.position = this.pushedPosition;
		}
		private int ReadByte() {
			int b = this.input.ReadByte();
			if (b < 0)
				throw new EndOfStreamException("The Deflate data ended too soon");
			return b;
		}
	}
}
