using System;
using System.Collections.Generic;
using System.Linq;

namespace DeflateLib {
	internal static class DeflateUtils {
		#region General constants
		/// <summary>
		/// The maximum distance - here is the sliding window size
		/// </summary>
		internal const int MaxDistance = 32768;
		/// <summary>
		/// The maximum length of a match
		/// </summary>
		internal const int MaxLength = 258;
		/// <summary>
		/// The maximum code in the code tree
		/// </summary>
		internal const int MaxCode = 285;
		/// <summary>
		/// The maximum code in the static code tree
		/// </summary>
		internal const int MaxStaticCode = 287;
		/// <summary>
		/// The maximum distance code in the code tree
		/// </summary>
		internal const int MaxDistanceCode = 29;
		/// <summary>
		/// The maximum distance code count in the static code tree
		/// </summary>
		internal const int MaxStaticDistanceCode = 31;
		/// <summary>
		/// The maximum length of a huffman code
		/// </summary>
		internal const int MaxHuffmanCodeLength = 15;
		/// <summary>
		/// The code of the End of Block symbol
		/// </summary>
		internal const int EndOfBlockCode = 256;
		/// <summary>
		/// The block type of a block with no compression
		/// </summary>
		internal const int NoCompresstionBlockType = 0;
		/// <summary>
		/// The block type of a block compressed with the static code tree
		/// </summary>
		internal const int StandardCodeBlockType = 1;
		/// <summary>
		/// The block type of a block compressed with a dynamic code tree
		/// </summary>
		internal const int DynamicCodeBlockType = 2;
		/// <summary>
		/// The maximum offset of encoded length codes
		/// </summary>
		private const int EncodedLengthCodeOffset = 257;
		/// <summary>
		/// On this index code length code tree starts
		/// </summary>
		internal const int SpecialLengthCodeStart = 16;
		/// <summary>
		/// The last index in the code length code tree
		/// </summary>
		internal const int MaxSpecialLengthCode = 18;
		/// <summary>
		///  This value was produced from analyzing the streams by gzip and can have another meaning
		/// </summary>
		internal const int RepeatOfSingleLengthCode = 16;
		/// <summary>
		/// This value was produced from analyzing the streams by gzip and can have another meaning
		/// </summary>
		internal const int RepeatOfZeroLengthCode = 17;
		/// <summary>
		/// This value was produced from analyzing the streams by gzip and can have another meaning
		/// </summary>
		internal const int RepeatOfZeroLengthLargeCode = 18;
		#endregion
		#region Data
		/// <summary>
		/// Static codes set - defined by the deflate format
		/// </summary>
		private static TreeNode[] staticCodes = new TreeNode[288];
		/// <summary>
		/// Static code distances - definded by the deflate format
		/// </summary>
		private static TreeNode[] staticDistanceCodes = new TreeNode[32];

		internal static TreeNode[] StaticCodes { get { return DeflateUtils.staticCodes; } }
		internal static TreeNode[] StaticDistanceCodes { get { return DeflateUtils.staticDistanceCodes; } }
		/// <summary>
		/// The static codes and two code trees to encode and decode the data - they are built
		/// using <see cref="DeflateUtils.staticCodes"/> and <see cref="DeflateUtils.staticDistanceCodes"/>
		/// </summary>
		private static CodesAndDistances staticCodesAndDistances;
		internal static CodesAndDistances StaticCodesAndDistances { get { return DeflateUtils.staticCodesAndDistances; } }
		/// <summary>
		/// The tree to encode and decode code lengths.
		/// An btw this is the order to sent this values also.
		/// </summary>
		private static int[] lengthsMap = new int[] {
			SpecialLengthCodeStart,
	        RepeatOfZeroLengthCode,
	        MaxSpecialLengthCode,
	        0,  8,  7,  9,  6, 10,  5, 11,  4, 12,  3, 13,  2, 14,  1, MaxHuffmanCodeLength
		};
		internal static int[] LengthsMap { get { return DeflateUtils.lengthsMap; } }
		/// <summary>
		/// Code lengths have so variables lengths. This is the table for their start.
		/// </summary>
		private static int[] encodedLengthStart = new int[] {
			3,   4,   5,   6,   7,   8,   9,   10,  11,  13,  15,  17,  19,  23,  27, 31,
       35,  43,  51,  59,  67,  83,  99,  115, 131, 163, 195, 227, 258
		};
		/// <summary>
		/// This is the table with the lengths of additional bits after each code.
		/// It defined how much bits need to be read to get a part of the value.
		/// </summary>
		private static int[] encodedLengthAdditionalBits = new int[] {
			0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0
		};
		/// <summary>
		/// Code distances have so variables lengths. This is the table for their start.
		/// </summary>
		private static int[] encodedDistanceStart = new int[] {
			1,     2,     3,     4,     5,     7,     9,     13,     17,    25,    33,    49,    65,    97,    129,   193,
       257,   385,   513,   769,   1025,  1537,  2049,  3073,   4097,  6145,  8193,  12289, 16385, 24577
		};
		/// <summary>
		/// This is the table with the lengths of additional bits after each code for the distances
		/// </summary>
		private static int[] encodedDistanceAdditionalBits = new int[] {
			0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13
		};
		#endregion
		static DeflateUtils() {
			#region Fill trees
			/*
			 * 	Lit Value    Bits        Codes
		       ---------     ----        -----
                  0 - 143     8          00110000 through
                                         10111111
                144 - 255     9          110010000 through
                                         111111111
                256 - 279     7          0000000 through
                                         0010111
                280 - 287     8          11000000 through
                                         11000111
		*/
			for (int i = 0; i <= 143; i++) {
				DeflateUtils.staticCodes[i].Code = 48 + i;
				DeflateUtils.staticCodes[i].Len = 8;
			}
			for (int i = 144; i <= 255; i++) {
				DeflateUtils.staticCodes[i].Code = 400 + (i - 144);
				DeflateUtils.staticCodes[i].Len = 9;
			}
			for (int i = 256; i <= 279; i++) {
				DeflateUtils.staticCodes[i].Code = (i - 256);
				DeflateUtils.staticCodes[i].Len = 7;
			}
			for (int i = 280; i <= 287; i++) {
				DeflateUtils.staticCodes[i].Code = 192 + (i - 280);
				DeflateUtils.staticCodes[i].Len = 8;
			}

			for (int i = 0; i <= 31; i++) {
				DeflateUtils.staticDistanceCodes[i].Code = i;
				DeflateUtils.staticDistanceCodes[i].Len = 5;
			}


			DeflateUtils.staticCodesAndDistances = DeflateUtils.BuildHuffmanTrees(DeflateUtils.staticCodes, DeflateUtils.staticDistanceCodes);
			#endregion
		}
		/// <summary>
		/// Calculates the length of encoding the <paramref name="counts"/> with the tree given in the <paramref name="codeLengths"/>.
		/// </summary>
		/// <param name="counts">How many codes are there</param>
		/// <param name="codeLengths">The lengths of codes</param>
		/// <returns>The length of the encoded codes</returns>
		internal static int CalculateLength(int[] counts, int[] codeLengths) {
			int result = 0;
			for (int i = 0; i < counts.Length; i++) {
				result += counts[i] * codeLengths[i];
			}
			return result;
		}
		/// <summary>
		/// Calculates the length of encoding the <paramref name="counts"/> with the static code tree.
		/// </summary>
		/// <param name="counts">How many codes are there</param>
		/// <returns>The length in bits</returns>
		internal static int CalculateLengthInStaticCodes(int[] counts, int[] distanceCounts) {
			int result = 0;
			for (int i = 0; i < counts.Length; i++) {
				result += counts[i] * DeflateUtils.staticCodes[i].Len;
			}
			for (int i = 0; i < distanceCounts.Length; i++) {
				result += distanceCounts[i] * DeflateUtils.staticDistanceCodes[i].Len;
			}
			return result;
		}
		internal static TreeNode[] BuildCodes(int[] lengths) {
			TreeNode[] result = new TreeNode[lengths.Length];
			for (int i = 0; i < lengths.Length; i++) {
				result[i].Len = lengths[i];
			}
			DeflateUtils.BuildCodes(result);
			return result;
		}
		internal static void BuildCodes(TreeNode[] tree) {
			#region Calculate how much codes are there of this length
			int maxLen = tree[0].Len;
			int i;
			for (i = 1; i < tree.Length; i++) {
				if (maxLen < tree[i].Len)
					maxLen = tree[i].Len;
			}
			int[] numberOfLenghts = new int[maxLen + 1];
			for (i = 0; i<tree.Length; i++) {
				numberOfLenghts[tree[i].Len]++;
			}
			#endregion
			#region Calculate start code for lenght
			int[] nextCode = new int[maxLen + 1];
			int code = 0;
			numberOfLenghts[0] = 0;
			for (int bits = 1; bits <= maxLen; bits++) {
				code = (code + numberOfLenghts[bits - 1]) << 1;
				nextCode[bits] = code;
			}
			#endregion
			#region Create codes
			for (i = 0; i<tree.Length; i++) {
				int len = tree[i].Len;
				if (len != 0) {
					tree[i].Code = nextCode[len];
					nextCode[len]++;
				}
			}
			#endregion
		}
		internal static CodesAndDistances BuildHuffmanTrees(TreeNode[] codes, TreeNode[] distances) {
			CodesAndDistances result = new CodesAndDistances();
			result.Codes = BuildHuffmanTree(codes);
			result.Distances = BuildHuffmanTree(distances);
			return result;
		}
		struct IndexedTreeNode {
			internal TreeNode Node;
			internal UInt16 Index;
		}
		internal static HuffmanTree BuildHuffmanTree(TreeNode[] nodes) {
			List<IndexedTreeNode> indexedCodes = new List<IndexedTreeNode>();
			for (int i = 0; i < nodes.Length; i++) {
				if (nodes[i].Len > 0) {
					IndexedTreeNode node = new IndexedTreeNode();
					node.Node = nodes[i];
					node.Index = (UInt16)i;
					indexedCodes.Add(node);
				}
			}
			if (nodes.Length < 1)
				throw new DeflateLibException("No nodes to build a tree");
			HuffmanTree result = BuildHuffmanTreeBranch(indexedCodes, 0, 0);
			return result;
		}
		private static HuffmanTree BuildHuffmanTreeBranch(List<IndexedTreeNode> nodes, int prefix, int prefixLength) {
			List<IndexedTreeNode> zero = new List<IndexedTreeNode>();
			List<IndexedTreeNode> one = new List<IndexedTreeNode>();

			HuffmanTree tree = new HuffmanTree();
			tree.IsLeaf = false;

			for (int i = 0; i < nodes.Count; i++) {
				if ((nodes[i].Node.Len) == prefixLength && nodes[i].Node.Code == prefix) {
					tree.IsLeaf = true;
					tree.SymbolIndex = nodes[i].Index;
					continue;
				}

				bool zeroBranch = ((nodes[i].Node.Code >> (nodes[i].Node.Len - prefixLength - 1)) & 1) != 0;
				if (zeroBranch)
					one.Add(nodes[i]);
				else
					zero.Add(nodes[i]);
			}
			if (tree.IsLeaf) {
				if ((one.Count > 0) || (zero.Count > 0))
					throw new DeflateLibException("Invalid codes for the tree");
				return tree;
			} else {
				if (zero.Count > 0) {
					tree.Zero = BuildHuffmanTreeBranch(zero, prefix << 1, prefixLength + 1);
				}
				if (one.Count > 0) {
					tree.One = BuildHuffmanTreeBranch(one, (prefix << 1) | 1, prefixLength + 1);
				}
				return tree;
			}
		}
		/// <summary>
		/// Decodes the Length using the <see cref="DeflateUtils.encodedLengthStart"/> and <see cref="DeflateUtils.encodedLengthAdditionalBits"/>.
		/// </summary>
		/// <param name="code">length code to decode</param>
		/// <param name="start">the start of the decoded length</param>
		/// <param name="bitsToRead">bits we need to read to read the full length</param>
		internal static void DecodeLength(int code, out int start, out int bitsToRead) {
			start = DeflateUtils.encodedLengthStart[code - DeflateUtils.EncodedLengthCodeOffset];
			bitsToRead = DeflateUtils.encodedLengthAdditionalBits[code - DeflateUtils.EncodedLengthCodeOffset];
		}
		/// <summary>
		/// Encodes the length using <see cref="DeflateUtils.encodedLengthStart"/> and <see cref="DeflateUtils.encodedLengthAdditionalBits"/>.
		/// </summary>
		/// <param name="length">the length to encode</param>
		/// <param name="code">the length encoded to length code</param>
		/// <param name="bits">additional bits we need to encode the length properly</param>
		/// <param name="bitsLength">how much bits are needed to write the additional bits</param>
		internal static void EncodeLength(int length, out int code, out int bits, out int bitsLength) {
			int codeIndex = Array.BinarySearch(DeflateUtils.encodedLengthStart, length);
			if (codeIndex < 0)
				codeIndex = ~codeIndex - 1;
			code = codeIndex + DeflateUtils.EncodedLengthCodeOffset;
			bits = length - DeflateUtils.encodedLengthStart[codeIndex];
			bitsLength = DeflateUtils.encodedLengthAdditionalBits[codeIndex];
		}
		/// <summary>
		/// Decodes the distance using the <see cref="DeflateUtils.encodedDistanceStart"/> and <see cref="DeflateUtils.encodedDistanceAdditionalBits"/>.
		/// </summary>
		/// <param name="code">distance code to decode</param>
		/// <param name="start">the start of the decoded distance</param>
		/// <param name="bitsToRead">bits we need to read to read the full distance</param>
		internal static void DecodeDistance(int code, out int start, out int bitsToRead) {
			start = DeflateUtils.encodedDistanceStart[code];
			bitsToRead = DeflateUtils.encodedDistanceAdditionalBits[code];
		}
		/// <summary>
		/// Encodes the distance using <see cref="DeflateUtils.encodedDistanceStart"/> and <see cref="DeflateUtils.encodedDistanceAdditionalBits"/>.
		/// </summary>
		/// <param name="distance">the distance to encode</param>
		/// <param name="code">the distance encoded to distance code</param>
		/// <param name="bits">additional bits we need to encode the distance properly</param>
		/// <param name="bitsLength">how much bits are needed to write the additional bits</param>
		internal static void EncodeDistance(int distance, out int code, out int bits, out int bitsLength) {
			int codeIndex = Array.BinarySearch(DeflateUtils.encodedDistanceStart, distance);
			if (codeIndex < 0)
				codeIndex = ~codeIndex - 1;
			code = codeIndex;
			bits = distance - DeflateUtils.encodedDistanceStart[codeIndex];
			bitsLength = DeflateUtils.encodedDistanceAdditionalBits[codeIndex];
		}

		internal static int[] GetCodeLengths(int[] counts, int maxCodeLength) {
			return PackageMergeAlgorithm.Compute(counts, maxCodeLength);
		}

		internal static int[] GetCodeLengths(int[] counts) {
			return DeflateUtils.GetCodeLengths(counts, DeflateUtils.MaxHuffmanCodeLength);
		}

		internal static int GetExtraBitsForLengthCode(int code) {
			switch (code) {
				case DeflateUtils.SpecialLengthCodeStart:
					return 2;
				case DeflateUtils.RepeatOfZeroLengthCode:
					return 3;
				case DeflateUtils.RepeatOfZeroLengthLargeCode:
					return 7;
				default:
					return 0;
			}
		}

		internal static int[] CompactCodeLengths(int[] counts, int offset, int length) {
			List<int> result = new List<int>();
			for (int i = 0; i < length; ) {
				if (counts[offset + i] == 0) {
					int j = 0;
					do {
						j++;
					} while (((i + j) < length) && (j < 0x8a) && (counts[offset + i + j] == 0));
					if (j < 3) {
						if (j >= 1)
							result.Add(0);
						if (j >= 2)
							result.Add(0);
					} else if (j < 0xb) {
						result.Add(DeflateUtils.RepeatOfZeroLengthCode);
						result.Add(j - 3);
					} else {
						result.Add(DeflateUtils.RepeatOfZeroLengthLargeCode);
						result.Add(j - 11);
					}
					i += j;
				} else {
					int len = counts[offset + (i++)];
					result.Add(len);
					int j;
					for (j = 0; (((i + j) < length) && (j < 6) && (counts[offset + i + j] == len)); j++) { }
					if (j >= 3) {
						result.Add(DeflateUtils.RepeatOfSingleLengthCode);
						result.Add(j - 3);
						i += j;
					}
				}
			}
			return result.ToArray();
		}
		[System.Diagnostics.Conditional("DETAILS")]
		internal static void DumpTrees(string filename, int[] clen, TreeNode[] codes, TreeNode[] distances) {
		}
		[System.Diagnostics.Conditional("DETAILS")]
		internal static void DumpTrees(string filename, int[] clen, int[] codes, int[] distances) {
		}
	}
}
