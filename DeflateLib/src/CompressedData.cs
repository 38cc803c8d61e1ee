/*
 * Holds a compressed symbol stream in two lists. Codes gets literal bytes, length and distance
 * codes each followed by its extra-bit value, and the end-of-block symbol. CodeBits gets only the
 * extra-bit counts. LengthWritten counts the uncompressed bytes the stream stands for.
 */
using System;
using System.Collections.Generic;

namespace DeflateLib
{
	public sealed class CompressedData
	{
		internal List<ushort> Codes = new List<ushort>();
		internal List<byte> CodeBits = new List<byte>();

		internal int LengthWritten;

		public CompressedData()
		{
			this.LengthWritten = 0;
		}

		public void WriteByte(byte b)
		{
			this.Codes.Add(b);
			this.LengthWritten++;
		}

		/// <summary>
		/// Writes a distance/length couple; distance must be between 1 and 32768
		/// </summary>
		public void WriteDistanceLength(int distance, int length)
		{
			if (distance < 1 || distance > DeflateUtils.MaxDistance)
				throw new ArgumentOutOfRangeException("distance");

			if (length < 3 || length > DeflateUtils.MaxLength)
				throw new ArgumentOutOfRangeException("length");

			int lcode, lextra;
			int lextralen;

			DeflateUtils.EncodeLength(length, out lcode, out lextra, out lextralen);

			int dcode, dextra;
			int dextralen;

			DeflateUtils.EncodeDistance(distance, out dcode, out dextra, out dextralen);

			// Each pair adds four Codes entries and two CodeBits entries, so readers must walk
			// both lists in step.
			Codes.Add((ushort)lcode);
			Codes.Add((ushort)lextra);
			CodeBits.Add((byte)lextralen);
			Codes.Add((ushort)dcode);
			Codes.Add((ushort)dextra);
			CodeBits.Add((byte)dextralen);

			LengthWritten += length;
		}

		internal void WriteEOB()
		{
			Codes.Add(DeflateUtils.EndOfBlockCode);
		}
	}
}
