/*
 * The decoders' history: a ring of the last bytes written, read back by distance. Push marks a
 * point; Pop undoes every write made since then, keeping a copy of each ring byte a write covers.
 */
using System;

namespace DeflateLib {
	internal sealed class InfiniteBuffer {
		private byte[] data;
		/// <summary>
		/// How many bytes were ever written
		/// </summary>
		private long position;

		private long pushedPosition;
		private byte[] saved;
		private int savedCount;

		public InfiniteBuffer(int size) {
			this.data = new byte[size];
			this.saved = new byte[size];
		}
		public long RealPosition { get { return this.position; } }

		public void WriteByte(byte b) {
			this.Save(1);
			this.data[this.position % this.data.Length] = b;
			this.position++;
		}
		public void Write(byte[] buffer, int offset, int count) {
			this.Save(count);
			if (count > this.data.Length) {
				this.position += count - this.data.Length;
				offset += count - this.data.Length;
				count = this.data.Length;
			}
			this.CopyIn(buffer, offset, this.position, count);
			this.position += count;
		}
		/// <summary>
		/// Returns <paramref name="length"/> bytes that start <paramref name="distance"/> bytes back.
		/// </summary>
		public byte[] GetData(int distance, int length) {
			if (distance > this.position || distance > this.data.Length)
				throw new DeflateLibException("Distance is outside the history");
			byte[] result = new byte[length];
			this.CopyOut(this.position - distance, result, 0, length);
			return result;
		}
		public void Push() {
			this.pushedPosition = this.position;
			this.savedCount = 0;
		}
		public void Pop() {
			this.CopyIn(this.saved, 0, this.pushedPosition, this.savedCount);
			this.position = this.pushedPosition;
			this.savedCount = 0;
		}
		/// <summary>
		/// Keeps what the next <paramref name="count"/> bytes written will cover, unless it was kept already.
		/// </summary>
		private void Save(int count) {
			long covered = Math.Min(this.position + count - this.pushedPosition, this.data.Length);
			if (covered > this.savedCount) {
				this.CopyOut(this.pushedPosition + this.savedCount, this.saved, this.savedCount, (int)covered - this.savedCount);
				this.savedCount = (int)covered;
			}
		}
		private void CopyIn(byte[] source, int offset, long to, int length) {
			while (length > 0) {
				int index = (int)(to % this.data.Length);
				int part = Math.Min(length, this.data.Length - index);
				Array.Copy(source, offset, this.data, index, part);
				to += part;
				offset += part;
				length -= part;
			}
		}
		private void CopyOut(long from, byte[] target, int offset, int length) {
			while (length > 0) {
				int index = (int)(from % this.data.Length);
				int part = Math.Min(length, this.data.Length - index);
				Array.Copy(this.data, index, target, offset, part);
				from += part;
				offset += part;
				length -= part;
			}
		}
	}
}
