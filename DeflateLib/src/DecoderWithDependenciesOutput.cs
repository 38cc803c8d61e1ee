/*
 * Decodes a raw Deflate stream without rollback and can report each back-reference whose source
 * lies before the start of the returned output. The four-argument Read returns only bytes. The
 * five-argument Read and ReadExact collect PreviousDataDependency records from ReadBlockData, and
 * GetDecompressionState exposes the current block's header and bit positions. Decoded bytes pass
 * through a 32769-byte history buffer, and a copy cut short by the caller's count resumes through
 * delayedOffset and delayedCount.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeflateLib
{
	internal sealed class DecoderWithDependenciesOutput
	{
		public System.IO.Stream Input
		{
			get { return this.input; }
		}

		private InfiniteBuffer buffer = new InfiniteBuffer(DeflateUtils.MaxDistance + 1);

		private Stream input;
		private BitReader reader;

		private bool isFinalBlock;
		private int block0DataLeft;

		private int blockType = -1;

		private long blockBitPosition;
		private long lastBitPosition;

		private CodesAndDistances huffmanTrees;
		private int delayedOffset = -1;
		private bool endOfBlocks;

		private int delayedCount;
		private bool isEobFound;

		public DecoderWithDependenciesOutput(Stream input)
		{
			if (input == null)
				throw new ArgumentNullException("input");

			this.input = input;
			this.reader = new BitReader(input);
		}

		public void SetDictionary(byte[] data, int index, int length)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			if (index < 0 || length < 0 || index + length > data.Length)
				throw new ArgumentException("index or length is outside data");

			this.buffer.Write(data, index, length);
		}

		private void OnUnefficientTree()
		{

		}

		/// <summary>
		/// Offset is how many bytes before the start of the reported output a copy's source begins.
		/// Length is the whole copy length, and Data holds the source bytes taken from history, at
		/// most min(distance, length) of them.
		/// </summary>
		public class PreviousDataDependency
		{
			public int Offset { get; set; }

			public int Length { get; set; }

			public byte[] Data { get; set; }
		}

		/// <summary>
		/// Returns bytes only, with no rollback: any exception from decoding reaches the caller.
		/// </summary>
		public int Read(byte[] data, int index, int length)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			if (index < 0 || length < 0 || index + length > data.Length)
				throw new ArgumentException("index or length is outside data");

			if (length == 0 || this.endOfBlocks)
				return 0;

			int total = 0;

			while (total < length)
			{
				this.EnsureHeaderRead();

				if (this.endOfBlocks)
					break;

				int read = this.ReadBlockData(data, index + total, length - total);

				if (read > 0)
					total += read;
				else
					this.blockType = -1;
			}

			return total;
		}

		/// <summary>
		/// Reads up to count bytes and trims data to what was produced, so data.Length is the
		/// number decoded. dependencies is null when no copy reaches before the start.
		/// </summary>
		public void ReadExact(int count, out byte[] data, out PreviousDataDependency[] dependencies)
		{
			data = new byte[count];

			int total;

			this.Read(data, 0, count, out total, out dependencies);

			if (total < count)
			{
				byte[] newData = new byte[total];
				Array.Copy(data, newData, total);

				data = newData;
			}
		}

		/// <summary>
		/// Loops like the four-argument Read but gathers each step's dependencies, rebasing their
		/// offsets to the start of data[index].
		/// </summary>
		public void Read(byte[] data, int index, int length, out int readTotal, out PreviousDataDependency[] dependencies)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			if (index < 0 || length < 0 || index + length > data.Length)
				throw new ArgumentException("index or length is outside data");

			if (length == 0 || this.endOfBlocks)
			{
				readTotal = 0;
				dependencies = null;
			}

			int total = 0;

			List<PreviousDataDependency> ldep = null;

			while (total < length)
			{
				this.EnsureHeaderRead();

				if (this.endOfBlocks)
					break;

				int read;
				IEnumerable<PreviousDataDependency> deps;

				this.ReadBlockData(data, index + total, length - total, out read, out deps);

				if (deps != null)
				{
					foreach (PreviousDataDependency dep in deps)
					{
						// A step's offsets count from that step's own start, so subtracting the
						// bytes from earlier steps rebases them. With total 100, an offset of 130
						// becomes 30 and is kept, while an offset of 30 gives -70 and is dropped
						// because its source lies inside this call's output.
						int inCurrentDataIndex = dep.Offset - total;
						if (inCurrentDataIndex > 0)
						{
							if (ldep == null)
								ldep = new List<PreviousDataDependency>();

							ldep.Add(new PreviousDataDependency
							{
								Offset = dep.Offset - total,
								Length = dep.Length,
								Data = dep.Data,
							});
						}

					}
				}

				if (read > 0)
					total += read;
				else
					this.blockType = -1;
			}

			readTotal = total;
			// null, not an empty array, when no dependency was kept.
			dependencies = ldep != null ? ldep.ToArray() : null;
		}

		private void EnsureHeaderRead()
		{
			while (this.IsBlockHeaderExpected() && !this.endOfBlocks)
				this.endOfBlocks = !this.ReadBlockHeader();
		}

		private bool IsBlockHeaderExpected()
		{
			return this.blockType < 0;
		}

		/// <summary>
		/// Reads the final flag and the 2-bit block type and prepares that block; returns false
		/// once the final block has been read.
		/// </summary>
		private bool ReadBlockHeader()
		{
			if (this.isFinalBlock)
				return false;

			this.blockBitPosition = reader.CurrentPosition;

			this.isFinalBlock = this.reader.ReadBit();
			this.blockType = this.reader.ReadLSB(2);

			TreeNode[] codes, dist;

			switch (this.blockType)
			{
				case DeflateUtils.NoCompresstionBlockType:
					this.reader.Align();

					int len = this.reader.ReadLSB(16);
					int lenC = this.reader.ReadLSB(16);

					if (len != (~lenC & 0xFFFF))
						throw new DeflateLibException("Invalid length of no compression block");

					this.block0DataLeft = len;

					this.huffmanTrees = null;

					// Stored blocks have no end-of-block code, so this keeps the Huffman path from
					// running.
					this.isEobFound = true;

					break;

				case DeflateUtils.StandardCodeBlockType:
					this.block0DataLeft = 0;

					this.huffmanTrees = DeflateUtils.StaticCodesAndDistances;

					this.isEobFound = false;

					break;

				case DeflateUtils.DynamicCodeBlockType:
					ReadDynamic(this.reader, out codes, out dist);

					this.block0DataLeft = 0;

					this.huffmanTrees = DeflateUtils.BuildHuffmanTrees(codes, dist);

					this.isEobFound = false;

					break;

				default:
					throw new DeflateLibException("Unknown block type 3");
			}

			this.lastBitPosition = reader.CurrentPosition;

			return true;
		}

		/// <summary>
		/// Discards the dependencies for callers that only need the byte count.
		/// </summary>
		private int ReadBlockData(byte[] data, int offset, int count)
		{
			IEnumerable<PreviousDataDependency> deps;
			int read;

			this.ReadBlockData(data, offset, count, out read, out deps);

			return read;
		}

		/// <summary>
		/// Decodes up to count bytes and records a dependency for each back-reference decoded here
		/// whose distance exceeds the bytes produced so far in this step. Such a reference's source
		/// starts before the step's first byte.
		/// </summary>
		private void ReadBlockData(byte[] data, int offset, int count, out int read, out IEnumerable<PreviousDataDependency> dependencies)
		{
			int start = offset;

			List<PreviousDataDependency> l = null;

			if (this.blockType == DeflateUtils.NoCompresstionBlockType)
			{
				if (this.block0DataLeft > 0)
				{
					int len = Math.Min(count, this.block0DataLeft);

					this.reader.GetBytes(data, offset, len);

					this.buffer.Write(data, offset, len);

					this.block0DataLeft -= len;

					count -= len;
					offset += len;
				}
			}
			else if (!this.isEobFound)
			{
				if (this.delayedCount > 0)
					this.ReadBufferedData(data, ref offset, ref count);

				if (count > 0)
				{
					do
					{
						int huffmanCode = ReadHuffmanSequence(this.reader, this.huffmanTrees.Codes);

						this.isEobFound = huffmanCode == DeflateUtils.EndOfBlockCode;

						if (this.isEobFound)
							break;
						if (huffmanCode < DeflateUtils.EndOfBlockCode)
						{
							data[offset++] = (byte)huffmanCode;
							this.buffer.WriteByte((byte)huffmanCode);

							count--;
						}
						else if (huffmanCode <= DeflateUtils.MaxCode)
						{
							int len = DecodeLength(this.reader, huffmanCode);
							int dist = ReadAndDecodeDistance(this.reader, this.huffmanTrees.Distances);

							if (dist > this.buffer.RealPosition)
								throw new DeflateLibException("Distance cannot refer past the beginning");

							// This is the distance minus the bytes produced in this step. With 10
							// bytes produced and distance 15 it is 5, meaning the source starts 5
							// bytes before this step's output; 0 or less means the source lies
							// within that output.
							int inCurrentDataIndex = dist - (offset - start);

							if (inCurrentDataIndex > 0)
							{
								if (l == null)
									l = new List<PreviousDataDependency>();

								// Data is fetched with the same distance and size that
								// ReadBufferedData uses for the copy.
								l.Add(new PreviousDataDependency
								{
									Offset = inCurrentDataIndex,
									Length = len,
									Data = this.buffer.GetData(dist, dist < len ? dist : len),
								});
							}

							// Recorded as pending before copying, so a copy cut off by count
							// resumes on the next call.
							this.delayedOffset = dist;
							this.delayedCount = len;

							this.ReadBufferedData(data, ref offset, ref count);
						}
					} while (count > 0);
				}
			}

			this.lastBitPosition = this.reader.CurrentPosition;

			read = offset - start;

			dependencies = l;
		}

		/// <summary>
		/// Copies min(delayedCount, count) pending bytes. A distance shorter than the length
		/// repeats its distance-sized chunk, so distance 1 and length 4 after 'x' gives 'xxxx'.
		/// </summary>
		private void ReadBufferedData(byte[] data, ref int offset, ref int count)
		{
			int len = Math.Min(this.delayedCount, count);
			byte[] buf = this.buffer.GetData(this.delayedOffset, Math.Min(len, this.delayedOffset));

			count -= len;
			this.delayedCount -= len;

			while (len > buf.Length)
			{
				Array.Copy(buf, 0, data, offset, buf.Length);

				offset += buf.Length;
				len -= buf.Length;

				this.buffer.Write(buf, 0, buf.Length);
			}

			Array.Copy(buf, 0, data, offset, len);

			offset += len;

			this.buffer.Write(buf, 0, len);
		}

		/// <summary>
		/// Returns false if the stream ended before count bytes were skipped; exceptions are not
		/// caught here.
		/// </summary>
		public bool Skip(int count)
		{
			byte[] buf = new byte[1024];
			int read;

			while (count > 0 && (read = this.Read(buf, 0, Math.Min(1024, count))) > 0)
				count -= read;

			return count <= 0;
		}

		public void SkipToEnd()
		{
			byte[] buf = new byte[1024];

			while (this.Read(buf, 0, 1024) > 0)
			{
			}
		}

		private static int ReadHuffmanSequence(BitReader reader, HuffmanTree tree)
		{
			while (tree != null && !tree.IsLeaf)
			{
				bool bit = reader.ReadBit();

				tree = bit ? tree.One : tree.Zero;
			}

			if (tree == null)
				throw new DeflateLibException("Invalid huffman code");

			return tree.SymbolIndex;
		}

		private static int DecodeLength(BitReader reader, int code)
		{
			int lengthMin, lengthExtraLen;

			DeflateUtils.DecodeLength(code, out lengthMin, out lengthExtraLen);

			if (lengthExtraLen > 0)
			{
				int len = reader.ReadLSB(lengthExtraLen);

				if (code == 284 && len > 30)
					throw new DeflateLibException("Invalid length code extra (284)");

				return lengthMin + len;
			}
			else
				return lengthMin;
		}

		private static int ReadAndDecodeDistance(BitReader reader, HuffmanTree distancesHuffman)
		{
			int distCode = ReadHuffmanSequence(reader, distancesHuffman);

			if (distCode > DeflateUtils.MaxDistanceCode)
				throw new DeflateLibException("Invalid distance code");

			int distance, distExtraLen;

			DeflateUtils.DecodeDistance(distCode, out distance, out distExtraLen);

			if (distExtraLen > 0)
			{
				int len = reader.ReadLSB(distExtraLen);

				return distance + len;
			}
			else
				return distance;
		}

		/// <summary>
		/// Reads the three counts and the code-length alphabet's 3-bit lengths in LengthsMap order.
		/// It then decodes one combined length sequence and splits it into literal/length and
		/// distance lengths.
		/// </summary>
		private void ReadDynamic(BitReader reader, out TreeNode[] codes, out TreeNode[] distances)
		{
			int clitLen = reader.ReadLSB(5) + 257;
			int cdistLen = reader.ReadLSB(5) + 1;
			int clenLen = reader.ReadLSB(4) + 4;

			// Counts 287 and 288 fit the 5-bit field but name no symbols.
			if (clitLen > 286)
				throw new DeflateLibException("Invalid tree literals amount");

			int[] indicesMap = DeflateUtils.LengthsMap;
			int[] tree1LenBits = new int[19];

			int i;

			for (i = 0; i < clenLen; i++)
				tree1LenBits[indicesMap[i]] = reader.ReadLSB(3);

			TreeNode[] tree1Codes = DeflateUtils.BuildCodes(tree1LenBits);
			HuffmanTree tree1 = DeflateUtils.BuildHuffmanTree(tree1Codes);

			int[] lengthsArr = ReadLengthsSequence(reader, tree1, clitLen + cdistLen);

			codes = new TreeNode[clitLen];

			for (i = 0; i < clitLen; i++)
				codes[i].Len = lengthsArr[i];

			DeflateUtils.BuildCodes(codes);

			distances = new TreeNode[cdistLen];
			for (i = 0; i < cdistLen; i++)
				distances[i].Len = lengthsArr[i + clitLen];

			DeflateUtils.BuildCodes(distances);
		}

		/// <summary>
		/// 16 repeats the previous length 3–6 times; 17 and 18 leave 3–10 and 11–138 zeros by only
		/// moving i, since the array starts zeroed.
		/// </summary>
		private static int[] ReadLengthsSequence(BitReader reader, HuffmanTree lengthsHuffman, int length)
		{
			int[] arr = new int[length];
			int i;
			int code;

			for (i = 0; i < length; i++)
			{
				code = ReadHuffmanSequence(reader, lengthsHuffman);

				if (code < DeflateUtils.SpecialLengthCodeStart)
					arr[i] = code;
				else if (code == DeflateUtils.RepeatOfSingleLengthCode)
				{
					int rep = reader.ReadLSB(2) + 3;

					if (i == 0 || rep + i > arr.Length)
						throw new DeflateLibException("Invalid code length extra bits (16)");

					for (int j = 0; j < rep; j++)
						arr[i + j] = arr[i - 1];

					i += rep - 1;
				}
				else if (code == DeflateUtils.RepeatOfZeroLengthCode)
				{
					int rep = reader.ReadLSB(3) + 3;

					if (rep + i > arr.Length)
						throw new DeflateLibException("Invalid code length extra bits (17)");

					i += rep - 1;
				}
				else if (code == DeflateUtils.RepeatOfZeroLengthLargeCode)
				{
					int rep = reader.ReadLSB(7) + 11;

					if (rep + i > arr.Length)
						throw new DeflateLibException("Invalid code length extra bits (18)");

					i += rep - 1;
				}
				else
					throw new DeflateLibException("Invalid code length");
			}

			return arr;
		}

		/// <summary>
		/// Reads a pending header first, so the state names the block the next byte comes from;
		/// returns null once all blocks are done. After a stored block's last byte is returned, the
		/// state can still name that block with Block0Delayed 0, because the next header is read
		/// only when more output is asked for.
		/// </summary>
		public DecompressionState GetDecompressionState()
		{
			this.EnsureHeaderRead();

			if (this.endOfBlocks)
				return null;

			DecompressionState ds = new DecompressionState();

			ds.IsBlockFinal = this.isFinalBlock;
			ds.BlockType = this.blockType;
			ds.BlockBitPosition = this.blockBitPosition;
			ds.DataBitPosition = this.lastBitPosition;

			// Only the counter that matters for the block type is copied; the other stays 0.
			switch (this.blockType)
			{
				case DeflateUtils.NoCompresstionBlockType:
					ds.Block0Delayed = this.block0DataLeft;
					break;
				case DeflateUtils.StandardCodeBlockType:
				case DeflateUtils.DynamicCodeBlockType:
					ds.Block12Delayed = this.delayedCount;
					break;
			}

			return ds;
		}

		/// <summary>
		/// Snapshot from GetDecompressionState. BlockBitPosition is the bit where the block header
		/// starts, and DataBitPosition is the reader's position after the last header or data read.
		/// </summary>
		public class DecompressionState
		{
			public bool IsBlockFinal;

			public int BlockType;

			public long BlockBitPosition;
			public long DataBitPosition;

			public int Block0Delayed;

			public int Block12Delayed;
		}
	}
}
