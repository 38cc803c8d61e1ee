/*
 * Turns a byte array into CompressedData by finding only two kinds of repeat: runs of one byte,
 * which are sent as distance 1, and alternating byte pairs, which are sent as distance 2. All
 * other bytes, including the first and any left at the end, go out as literals. Initialize keeps
 * no state.
 */
namespace DeflateLib
{
	internal class CharSequenceCompressor : ICompressor
	{
		public void Initialize(byte[] data, int index, int length)
		{ }

		public CompressedData Compress(byte[] data, int index, int length)
		{
			CompressedData cd = new CompressedData();

			if (length == 0)
				return cd;

			cd.WriteByte(data[index]);

			// From here on positions are taken in data itself, so length becomes the end of the range.
			int pos = index + 1;
			length += index;

			while (pos < length - 2)
			{
				//r0ZcZr0Z
				if (data[pos - 1] == data[pos + 1] && data[pos] == data[pos + 2])
				{
					//rZrZ
					if (data[pos] == data[pos + 1])
					{
						//rZrZrZrZrZ
						int len = 3;

						// For 'aaaaa', pos is 1 and len grows from 3 to 4 before reaching the
						// array end, giving distance 1 and length 4.
						while (pos + len < length && data[pos] == data[pos + len] && len < DeflateUtils.MaxLength)
							len++;

						cd.WriteDistanceLength(1, len);

						pos += len;
					}
					else if (pos < length - 3 && data[pos + 1] == data[pos + 3])
					{
						//r0rZr0
						int len = 3;

						cd.WriteByte(data[pos++]);

						while (pos + len < length && data[pos + (len & 1)] == data[pos + len] && len < DeflateUtils.MaxLength)
							len++;

						cd.WriteDistanceLength(2, len);

						pos += len;
					}
					else
						cd.WriteByte(data[pos++]);
				}
				else
					cd.WriteByte(data[pos++]);
			}

			while (pos < length)
				cd.WriteByte(data[pos++]);

			return cd;
		}
	}
}
