/*
 * Thrown when the Deflate data or its code trees are invalid.
 */
using System;

namespace DeflateLib {
	public class DeflateLibException : Exception {
		public DeflateLibException(String message) : base(message) {
		}
	}
}
