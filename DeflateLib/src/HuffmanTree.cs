using System;

namespace DeflateLib {
	/// <summary>
	/// This class represents a single tree with the decoded letters in the leafs
	/// </summary>
	internal class HuffmanTree {
		internal Boolean IsLeaf;
		internal UInt16 SymbolIndex;
		internal HuffmanTree Zero;
		internal HuffmanTree One;
	}
	/// <summary>
	/// This class represents a pair of trees which where used to encode the data
	/// </summary>
	internal class CodesAndDistances {
		internal HuffmanTree Codes;
		internal HuffmanTree Distances;
	}
}
