/*
 * One item of the GZIP extra field: the two subfield id bytes and its data.
 */
using System;

namespace DeflateLib {
	public class GZipExtra {
		public Byte SI1;
		public Byte SI2;
		public Byte[] Data;
	}
}
