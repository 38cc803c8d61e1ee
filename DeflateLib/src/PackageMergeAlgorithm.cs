/*
 * Length-limited Huffman code lengths by the package-merge algorithm.
 */
using System;
using System.Collections.Generic;

namespace DeflateLib {
	internal static class PackageMergeAlgorithm {
		/// <summary>
		/// A symbol (a leaf) or a package of two cheaper items
		/// </summary>
		private sealed class Item {
			internal long Weight;
			internal int Symbol = -1;
			internal Item First;
			internal Item Second;
		}
		/// <summary>
		/// Returns a code length of at most <paramref name="maxLength"/> for each symbol whose count is not 0, and 0 for the rest.
		/// </summary>
		public static int[] Compute(int[] counts, int maxLength) {
			int[] lengths = new int[counts.Length];
			List<Item> leaves = new List<Item>();
			for (int i = 0; i < counts.Length; i++) {
				if (counts[i] > 0)
					leaves.Add(new Item { Weight = counts[i], Symbol = i });
			}
			if (leaves.Count == 1)
				lengths[leaves[0].Symbol] = 1;
			if (leaves.Count <= 1)
				return lengths;
			if ((1L << maxLength) < leaves.Count)
				throw new DeflateLibException("Too many symbols for the code length limit");
			leaves.Sort((a, b) => a.Weight.CompareTo(b.Weight));

			List<Item> items = leaves;
			for (int level = 1; level < maxLength; level++) {
				List<Item> merged = new List<Item>(leaves.Count * 2);
				int leaf = 0;
				for (int i = 0; i + 1 < items.Count; i += 2) {
					Item package = new Item { Weight = items[i].Weight + items[i + 1].Weight, First = items[i], Second = items[i + 1] };
					while (leaf < leaves.Count && leaves[leaf].Weight <= package.Weight)
						merged.Add(leaves[leaf++]);
					merged.Add(package);
				}
				while (leaf < leaves.Count)
					merged.Add(leaves[leaf++]);
				items = merged;
			}
			// Each time a symbol appears in the cheapest 2n - 2 items, its code grows by one bit.
			Stack<Item> pending = new Stack<Item>();
			for (int i = 0; i < 2 * leaves.Count - 2; i++)
				pending.Push(items[i]);
			while (pending.Count > 0) {
				Item item = pending.Pop();
				if (item.Symbol >= 0) {
					lengths[item.Symbol]++;
				} else {
					pending.Push(item.First);
					pending.Push(item.Second);
				}
			}
			return lengths;
		}
	}
}
