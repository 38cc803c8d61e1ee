using System;
using System.Linq;
using System.IO;

namespace DeflateLib {
	/// <summary>
	/// Encoding of the deflate format.
	/// </summary>
	public sealed class Encoder {
		public const int MaxEncodeLength = 32768;

		#region Fields
		private Stream output;
		private BitWriter writer;
		private ICompressor compressor;
		private CompressorFactory compressorFactory;
		#endregion
		#region Properties
		public Stream Output { get { return this.output; } }
		#endregion
		public Encoder(Stream output)
			: this(output, CompressorFactory.Default) {
		}
		public Encoder(Stream output, CompressorFactory compressorFactory) {
			if (output == null)
				throw new ArgumentNullException("output");
			if (compressorFactory == null)
				throw new ArgumentNullException("compressorFactory");

			this.output = output;
			this.writer = new BitWriter(output);
			this.compressorFactory = compressorFactory;
			this.compressor = compressorFactory.CreateCompressor();
			if (this.compressor == null)
				throw new InvalidOperationException("compressor was not created");
		}
		public void SetDictionary(byte[] data, int index, int length) {
			ValidateDataIndexLength(data, index, length);
			this.compressor.Initialize(data, index, length);
		}
		/// <summary>
		/// Checks the validity of data, index and length.
		/// </summary>
		/// <param name="data">buffer</param>
		/// <param name="index">index in the buffer</param>
		/// <param name="length">length of the data</param>
		private static void ValidateDataIndexLength(byte[] data, int index, int length) {
			if (data == null)
				throw new ArgumentNullException("data");
			if (index < 0 || index > data.Length)
				throw new ArgumentOutOfRangeException("index");
			if (length < 0 || length > data.Length)
				throw new ArgumentOutOfRangeException("length");
			if (index + length > data.Length)
				throw new ArgumentException("data + length");
		}

		/// <summary>
		/// Counts how many codes are there for each symbol.
		/// </summary>
		/// <param name="compressedData">The <see cref="DeflateLib.CompressedData"/> we want to count</param>
		/// <param name="codeCounts">Counts how many letters and length descriptions are in the <see cref="DeflateLib.CompressedData"/></param>
		/// <param name="distanceCodeCounts">Counts how many distances are in the <see cref="DeflateLib.CompressedData"/></param>
		/// <param name="extraBitsLength">The length of additional bits to store the length and distances codes</param>
		internal void CountCodes(CompressedData compressedData, 
			out int[] codeCounts, out int[] distanceCodeCounts, out int extraBitsLength) {
			codeCounts = new int[DeflateUtils.MaxCode + 1];
			distanceCodeCounts = new int[DeflateUtils.MaxDistanceCode + 1];
			extraBitsLength = 0;
			int i = 0;
			int j = 0;
			while (i < compressedData.Codes.Count) {
				if (compressedData.Codes[i] <= DeflateUtils.EndOfBlockCode) {
					codeCounts[compressedData.Codes[i]]++;
					i += 1;
				} else {
					codeCounts[compressedData.Codes[i]]++;
					distanceCodeCounts[compressedData.Codes[i+2]]++;
					i += 4;
					extraBitsLength += compressedData.CodeBits[j] +compressedData.CodeBits[j + 1];
					j += 2;
				}
			}
		}
		/// <summary>
		/// Writes sync block to flush the writer. It flushes all bits and writes block with no compression
		/// or writes block with static tree with End of Block symbol.
		/// </summary>
		/// <param name="align">Should the block be writted with no compression?</param>
		/// <param name="last">Should this be the last block in the stream?</param>
		public void WriteSyncBlock(bool align, bool last) {
			this.writer.WriteBit(last);
			if (align) {
				this.writer.WriteLSB(DeflateUtils.NoCompresstionBlockType, 2);
				this.writer.Align();
				this.writer.WriteLSB(0, 16);
				this.writer.WriteLSB(0xffff, 16);
			} else {
				this.writer.WriteLSB(DeflateUtils.StandardCodeBlockType, 2);
				TreeNode node = DeflateUtils.StaticCodes[DeflateUtils.EndOfBlockCode];
				this.writer.WriteMSB(node.Code, node.Len);
			}
			if (last) {
				this.writer.Align();
			}
		}
		/// <summary>
		/// Writes data to the output by not compressing them.
		/// </summary>
		/// <param name="data">buffer</param>
		/// <param name="index">index in the buffer</param>
		/// <param name="length">length of data to copy</param>
		/// <param name="last">Should this be the last block in the stream?</param>
		public void Copy(byte[] data, int index, int length, bool last) {
			if (length > 0xffff)
				throw new ArgumentOutOfRangeException("length");
			ValidateDataIndexLength(data, index, length);

			this.writer.WriteBit(last);
			this.writer.WriteLSB(DeflateUtils.NoCompresstionBlockType, 2);
			this.writer.Align();
			this.writer.WriteLSB((UInt16)length, 16);
			this.writer.WriteLSB((UInt16)(~length), 16);
			OutputBytes(data, index, length);
			this.compressor.Initialize(data, index, length);
		}
		/// <summary>
		/// Encodes data into the stream by compressing it.
		/// </summary>
		/// <param name="data">buffer</param>
		/// <param name="index">index in the buffer</param>
		/// <param name="length">length of data to encode</param>
		/// <param name="last">Should this be the last block in the stream?</param>
		/// <exception cref="InvalidOperationException">Compression didn't compress all data from the input</exception>
		public void Encode(byte[] data, int index, int length, bool last) {
			if (length > MaxEncodeLength) throw new ArgumentOutOfRangeException("length");
			ValidateDataIndexLength(data, index, length);
			///Compress data into codes, distances and literals
			CompressedData compressedData = compressor.Compress(data, index, length);
			if (compressedData == null) throw new InvalidOperationException("compressor returned null");
			if (compressedData.LengthWritten != length) throw new InvalidOperationException("compressor did write all data");
			compressedData.WriteEOB();
			int[] counts, distanceCounts;
			int compresedDataExtraBitsCount;
			CountCodes(compressedData, out counts, out distanceCounts, out compresedDataExtraBitsCount);

			int[] codeLengths = DeflateUtils.GetCodeLengths(counts); //get dynamic code tree from counts for normal codes
			int[] distanceCodeLengths = DeflateUtils.GetCodeLengths(distanceCounts); //get dynamic code tree for distances

			///Length in bits if we will not compress it
			int noCompressionLength = (4 + length) * 8;
			if (writer.BitsToAligment < 3) noCompressionLength += 5 + writer.BitsToAligment; else noCompressionLength += writer.BitsToAligment - 3;
			///Length in bits if we will compress data using dynamic code tree
			int lengthOfDynamicTree = DeflateUtils.CalculateLength(codeLengths, counts) + DeflateUtils.CalculateLength(distanceCodeLengths, distanceCounts) +compresedDataExtraBitsCount;
			///Length in bits if we will compress data using static code tree
			int lengthOfStaticTree = DeflateUtils.CalculateLengthInStaticCodes(counts, distanceCounts) + compresedDataExtraBitsCount;
			///Should we compress data using the static code tree?
			bool sendStatic = (lengthOfStaticTree <= lengthOfDynamicTree) || (noCompressionLength <= lengthOfDynamicTree);

			if (!sendStatic) {
				///We uses the dynamic code tree - let's calculate an estimated size of it
				int treeSize = EstimateHuffmanTree(codeLengths, distanceCodeLengths);
				lengthOfDynamicTree = lengthOfDynamicTree + treeSize;
				///...and test it against no compression and static tree
				sendStatic = (lengthOfStaticTree <= lengthOfDynamicTree) || (noCompressionLength <= lengthOfDynamicTree);
			}
			
			///Since we do not want to check sendStatic twice in the cycle we will put sendStatic before
			///constructing the Huffman trees. turnStatic constants says that we will not write 
			///anyway static tree
			bool turnStatic = noCompressionLength < lengthOfStaticTree;

			writer.WriteBit(last);
			if (turnStatic && sendStatic) {
				///Writing from our buffer to the output stream
				writer.WriteLSB(DeflateUtils.NoCompresstionBlockType, 2);
				writer.Align();
				writer.WriteLSB(length, 16);
				writer.WriteLSB((~length) & 0xffff, 16);
				writer.Align();
				OutputBytes(data, index, length);
			} else {
				///Constructing code trees
				TreeNode[] codes, distances;
				if (sendStatic) {
					writer.WriteLSB(DeflateUtils.StandardCodeBlockType, 2);
					codes = DeflateUtils.StaticCodes;
					distances = DeflateUtils.StaticDistanceCodes;
				} else {
					writer.WriteLSB(DeflateUtils.DynamicCodeBlockType, 2);
					WriteHuffmanTree(codeLengths, distanceCodeLengths);
					codes = DeflateUtils.BuildCodes(codeLengths);
					distances = DeflateUtils.BuildCodes(distanceCodeLengths);
				}
				//Writing the actual data from codes
				WriteCodes(compressedData, codes, distances);
			}
			if (last) {
				writer.Align();
			}
		}
		public void ClearState() {
			compressor = compressorFactory.CreateCompressor();
			if (compressor == null) {
				throw new InvalidOperationException("compressor was not created");
			}
		}
		/// <summary>
		/// Writes all the codes tree and distances tree to the output with the additional bits.
		/// </summary>
		/// <param name="compressedData">the data to encode</param>
		/// <param name="codesTree">the codes tree to use to encode the <paramref name="compressedData"/></param>
		/// <param name="distanceCodesTree">the distance codes tree to use to encode the <paramref name="compressedData"/></param>
		private void WriteCodes(CompressedData compressedData, TreeNode[] codesTree, TreeNode[] distanceCodesTree) {
			int i = 0;
			int j = 0;
			while (i < compressedData.Codes.Count) {
				if (compressedData.Codes[i] <= DeflateUtils.EndOfBlockCode) {
					TreeNode literalCode = codesTree[compressedData.Codes[i]];
					this.writer.WriteMSB(literalCode.Code, literalCode.Len);
					i += 1;
				} else {
					TreeNode lengthCode = codesTree[compressedData.Codes[i]];
					this.writer.WriteMSB(lengthCode.Code, lengthCode.Len);
					if (compressedData.CodeBits[j] > 0) {
						this.writer.WriteLSB(compressedData.Codes[i + 1], compressedData.CodeBits[j]);
					}
					i += 2;
					j++;
					lengthCode = distanceCodesTree[compressedData.Codes[i]];
					this.writer.WriteMSB(lengthCode.Code, lengthCode.Len);
					if (compressedData.CodeBits[j] > 0) {
						this.writer.WriteLSB(compressedData.Codes[i + 1], compressedData.CodeBits[j]);
					}
					i += 2;
					j++;
				}
			}
		}
		/// <summary>
		/// Writes whole array to the output. This is why we will need to use the bit (mis)aligments
		/// in the output data
		/// </summary>
		/// <param name="data">buffer</param>
		/// <param name="offset">index in the buffer</param>
		/// <param name="length">length of data to write</param>
		private void OutputBytes(byte[] data, int offset, int length) {
			this.Output.Write(data, offset, length);
		}
		/// <summary>
		/// Write huffman tree to write the code tree with the code lengths so we will be able
		/// to decode data on the other side.
		/// </summary>
		/// <param name="symbolLengths">lengths of symbols</param>
		/// <param name="symbolDistanceLengths">lengths of distances</param>
		private void WriteHuffmanTree(int[] symbolLengths, int[] symbolDistanceLengths) {
			int[] clens = new int[19];

			int nlen = DeflateUtils.MaxCode + 1;
			for (; nlen > 257 && symbolLengths[nlen - 1] == 0; nlen--) ;

			int ndist = DeflateUtils.MaxDistanceCode + 1;
			for (; ndist > 1 && symbolDistanceLengths[ndist - 1] == 0; ndist--) ;

			int[] plen = new int[nlen + ndist];
			System.Array.Copy(symbolLengths, 0, plen, 0, nlen);
			System.Array.Copy(symbolDistanceLengths, 0, plen, nlen, ndist);
			int[] code_lengths = DeflateUtils.CompactCodeLengths(plen, 0, plen.Length);
			int i;
			for (i = 0; i < code_lengths.Length; i++) {
				clens[code_lengths[i]]++;
				if (code_lengths[i] >= DeflateUtils.SpecialLengthCodeStart)
					i++;
			}

			int[] b_lens = DeflateUtils.GetCodeLengths(clens, 7);

			int[] translationsMap = DeflateUtils.LengthsMap;

			int dataLength = DeflateUtils.MaxSpecialLengthCode + 1;
			for (; (dataLength > 4) && ((b_lens[translationsMap[dataLength - 1]]) == 0); dataLength--) ;
			///Lengths of codes tree, distance tree and length codes tree
			int countCodes = nlen - 257;
			int countDistances = ndist - 1;
			int countLengths = dataLength - 4;
			///Write this lengths
			writer.WriteLSB(countCodes, 5);
			writer.WriteLSB(countDistances, 5);
			writer.WriteLSB(countLengths, 4);
			///Write lengths of the length codes in the next n * 3 bits
			for (i = 0; i < dataLength; i++) {
				writer.WriteLSB(b_lens[translationsMap[i]], 3);
			}
			TreeNode[] bitLengthTree = DeflateUtils.BuildCodes(b_lens);
			for (i = 0; i < code_lengths.Length; i++) {
				int symbol = code_lengths[i];
				TreeNode node = bitLengthTree[symbol];
				writer.WriteMSB(node.Code, node.Len);
				if (symbol >= DeflateUtils.SpecialLengthCodeStart) {
					i++;
					writer.WriteLSB(code_lengths[i], DeflateUtils.GetExtraBitsForLengthCode(symbol));
				}
			}
		}

		private int EstimateHuffmanTree(int[] symbolLengths, int[] symbolDistanceLengths) {
			int[] clens = new int[19];
			int extraLen = 0;

			int nlen = DeflateUtils.MaxCode+1;
			for (; nlen > 257 && symbolLengths[nlen - 1] == 0; nlen--) ;

			int[] code_lengths = DeflateUtils.CompactCodeLengths(symbolLengths, 0, nlen);
			int i;
			for (i = 0; i < code_lengths.Length; i++) {
				clens[code_lengths[i]]++;
				if (code_lengths[i] >= DeflateUtils.SpecialLengthCodeStart) {
					extraLen += DeflateUtils.GetExtraBitsForLengthCode(code_lengths[i]);
					i++;
				}
			}
			
			int ndist = DeflateUtils.MaxDistanceCode+1;
			for (; ndist > 1 && symbolDistanceLengths[ndist - 1] == 0; ndist--) ;

			int[] distance_code_lengths = DeflateUtils.CompactCodeLengths(symbolDistanceLengths, 0, ndist);

			for (i = 0; i < distance_code_lengths.Length; i++)
			{
				clens[distance_code_lengths[i]]++;
				if (distance_code_lengths[i] >= DeflateUtils.SpecialLengthCodeStart)
				{
					extraLen += DeflateUtils.GetExtraBitsForLengthCode(distance_code_lengths[i]);
					i++;
				}
			}

			int[] b_lens = DeflateUtils.GetCodeLengths(clens);
			int code_lengths_sub_length = DeflateUtils.CalculateLength(clens, b_lens);
			int[] translationsMap = DeflateUtils.LengthsMap;

			int dataLength = DeflateUtils.MaxSpecialLengthCode+1;
			for (; (dataLength > 4) && ((b_lens[translationsMap[dataLength - 1]]) == 0); dataLength--) ;
			//14 bits: 5 bits for the count of codes, 5 bits for the count of distances, 4 bits for the count of length codes
			//dataLength * 3: write their lengths - our encoding uses 3 bits for each length
			//code_lengths_sub_length: The length of the code lengths themselves
			//extraLen: The length of the codes lengths mask writted in the next bits.
			return 14 + dataLength * 3 + code_lengths_sub_length + extraLen;
		}
	}
}
