/*
 * One symbol of a Huffman code: its code bits and their count.
 */
namespace DeflateLib {
	internal struct TreeNode {
		internal int Code;
		internal int Len;
	}
}
