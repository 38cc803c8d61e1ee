/*
 * Decompresses a raw Deflate bit stream on demand. Read asks for a block header when none is
 * active, then fills the caller's array through ReadBlockData, which copies stored bytes directly
 * or walks Huffman trees symbol by symbol. Every output byte is also appended to a history buffer
 * for back-references, and a copy cut short by the caller's count stays pending in delayedOffset
 * and delayedCount. Each step runs between PushDecoder and, on any exception, PopDecoder, so a
 * failed step leaves the fields, stream position, bit reader and history as they were before it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace DeflateLib
{
	public sealed class Decoder
	{
		public System.IO.Stream Input
		{
			get { return this.input; }
		}

		/// <summary>
		/// 32769 bytes leaves room for the largest Deflate distance, 32768.
		/// </summary>
		private InfiniteBuffer buffer = new InfiniteBuffer(DeflateUtils.MaxDistance + 1);

		private Stream input;
		private BitReader reader;

		private bool isFinalBlock;
		private int block0DataLeft;

		/// <summary>
		/// -1 means no block is active and the next step must read a header; 0, 1 and 2 are the
		/// stored, fixed-code and dynamic-code types.
		/// </summary>
		private int blockType = -1;

		private long blockBitPosition;
		private long lastBitPosition;

		private CodesAndDistances huffmanTrees;
		private int delayedOffset = -1;
		private bool endOfBlocks;

		private int delayedCount;
		private bool isEobFound;

		public Decoder(Stream input)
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
		/// Returns the number of bytes written at data[index]. This is 0 when length is 0 or all
		/// blocks are done, and fewer than length when the final block ends or a step throws.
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
                try
                {
                    // The snapshot covers one loop step only, so a failure undoes just this step
                    // and keeps the bytes counted in earlier steps.
                    this.PushDecoder();
                    this.EnsureHeaderRead();

                    if (this.endOfBlocks)
                        break;

                    int read = this.ReadBlockData(data, index + total, length - total);

					// Zero means the block has nothing left, so blockType goes back to -1 and the
					// next step reads a new header.
					if (read > 0)
						total += read;
					else
						this.blockType = -1;
                }
                catch (System.Exception)
                {
                    // Any exception, not only input running short, ends the call here: the step is
                    // rolled back and the bytes counted so far are returned.
                    this.PopDecoder();

                    break;
                }
			}

			return total;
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
		/// Reads the 1-bit final flag and the 2-bit block type, then sets up what ReadBlockData
		/// needs for that type. It returns false without reading once the final block has been
		/// read.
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

					// lenC must be the one's complement of len: for len 0x0005 it is 0xFFFA.
					if (len != (~lenC & 0xFFFF))
						throw new DeflateLibException("Invalid length of no compression block");

					this.block0DataLeft = len;

					this.huffmanTrees = null;

					// Stored blocks have no end-of-block symbol; setting isEobFound keeps
					// ReadBlockData away from the Huffman path.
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
        /// Restores the fields saved by PushDecoder and sets the input stream back to the saved
        /// position, which needs a seekable stream. It then lets reader and buffer undo to their
        /// own snapshots. The pre_ fields hold one snapshot, so each Pop undoes the latest Push.
        /// </summary>
        public void PopDecoder()
        {
            this.blockType = this.pre_blockType;
            this.isFinalBlock = this.pre_isFinalBlock;
            this.block0DataLeft = this.pre_block0DataLeft;
            this.blockBitPosition = this.pre_blockBitPosition;
            this.lastBitPosition = this.pre_lastBitPosition;
            this.delayedOffset = this.pre_delayedOffset;
            this.delayedCount = this.pre_delayedCount;
            this.isEobFound = this.pre_isEobFound;
            this.input.Position = this.pre_pos;

            if (this.reader != null)
            {
                this.reader.Pop();
            }

            if (this.buffer != null)
            {
                this.buffer.Pop();
            }
        }

        public void PushDecoder()
        {
            this.pre_blockType = this.blockType;
            this.pre_isFinalBlock = this.isFinalBlock;
            this.pre_block0DataLeft = this.block0DataLeft;
            this.pre_blockBitPosition = this.blockBitPosition;
            this.pre_lastBitPosition = this.lastBitPosition;
            this.pre_delayedOffset = this.delayedOffset;
            this.pre_delayedCount = this.delayedCount;
            this.pre_isEobFound = this.isEobFound;
            this.pre_pos = this.input.Position;

            if (this.reader != null)
            {
                this.reader.Push();
            }

            if (this.buffer != null)
            {
                this.buffer.Push();
            }
        }

        private int pre_blockType = -1;
        private bool pre_isFinalBlock;
        private int pre_block0DataLeft;
        private long pre_blockBitPosition;
        private long pre_lastBitPosition;
        private int pre_delayedOffset = -1;
        private int pre_delayedCount;
        private bool pre_isEobFound;
        private long pre_pos;

		/// <summary>
		/// Writes up to count bytes of the current block at data[offset] and returns how many. A
		/// result of 0 means the block is spent: its stored bytes are used up or its end-of-block
		/// code has been read.
		/// </summary>
		private int ReadBlockData(byte[] data, int offset, int count)
		{
			int start = offset;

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
				// A copy left pending by an earlier call is finished before any new symbol is
				// read.
				if (this.delayedCount > 0)
					this.ReadBufferedData(data, ref offset, ref count);

				if (count > 0)
				{
					do
					{
						// Symbols 0–255 are literal bytes, 256 ends the block, and 257–285 start a
						// length/distance copy.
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

							// The copy is recorded as pending before it runs, so if count runs out
							// part way, the rest is produced on the next call.
							this.delayedOffset = dist;
							this.delayedCount = len;

							this.ReadBufferedData(data, ref offset, ref count);
						}
					} while (count > 0);
				}
			}

			this.lastBitPosition = this.reader.CurrentPosition;

			return offset - start;
		}

		/// <summary>
		/// Produces min(delayedCount, count) bytes of the pending copy. When the distance is
		/// shorter than the length, only distance bytes are fetched and then repeated: with history
		/// ending 'ab', distance 2 and length 5, buf is 'ab' and the output is 'ababa'.
		/// delayedOffset stays unchanged because history grows by exactly the bytes copied.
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

		/// <summary>
		/// Walks down from the root one bit per level, 1 to One and 0 to Zero, until a leaf; a
		/// missing child means the bits match no code.
		/// </summary>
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

		/// <summary>
		/// Adds the extra bits to the base length from DeflateUtils.DecodeLength; in Deflate, code
		/// 265 is 11 plus one extra bit, so 11 or 12.
		/// </summary>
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
		/// Reads the literal/length count, the distance count and the code-length count, then the
		/// 3-bit code-length lengths in LengthsMap order. The small tree built from those decodes
		/// the lengths of both main alphabets, which are then split into codes and distances.
		/// </summary>
		private void ReadDynamic(BitReader reader, out TreeNode[] codes, out TreeNode[] distances)
		{
			int clitLen = reader.ReadLSB(5) + 257;
			int cdistLen = reader.ReadLSB(5) + 1;
			int clenLen = reader.ReadLSB(4) + 4;

			// The 5-bit field allows up to 288, but only 286 literal/length symbols exist.
			if (clitLen > 286)
				throw new DeflateLibException("Invalid tree literals amount");

			int[] indicesMap = DeflateUtils.LengthsMap;
			int[] tree1LenBits = new int[19];

			int i;

			for (i = 0; i < clenLen; i++)
				tree1LenBits[indicesMap[i]] = reader.ReadLSB(3);

			TreeNode[] tree1Codes = DeflateUtils.BuildCodes(tree1LenBits);
			HuffmanTree tree1 = DeflateUtils.BuildHuffmanTree(tree1Codes);

			// Both alphabets' lengths are decoded as one sequence, so a repeat code may run across
			// the boundary between them.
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
		/// A symbol of 0–15 is a length itself. Symbol 16 repeats the previous length 3–6 times, 17
		/// gives 3–10 zeros and 18 gives 11–138 zeros; since the array starts zeroed, 17 and 18
		/// only move i. Each repeat is checked against the array end, and i grows by rep - 1
		/// because the loop adds the last 1.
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
	}
}
