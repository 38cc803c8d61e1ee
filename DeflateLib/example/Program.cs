/*
 * Example: "compress IN OUT.gz" writes a gzip file, "decompress IN.gz OUT" reads one and checks its CRC and size.
 */
using System;
using System.IO;
using DeflateLib;

namespace DeflateExample {
	public static class Program {
		public static int Main(string[] args) {
			// Exit codes are 0 on success, 1 when the decoded data does not match the gzip
			// trailer, and 2 for a wrong command line.
			if (args.Length == 3 && args[0] == "compress") {
				Compress(args[1], args[2]);
				return 0;
			}
			if (args.Length == 3 && args[0] == "decompress")
				return Decompress(args[1], args[2]) ? 0 : 1;
			Console.Error.WriteLine("usage: compress IN OUT.gz | decompress IN.gz OUT");
			return 2;
		}

		private static void Compress(string inPath, string outPath) {
			byte[] data = File.ReadAllBytes(inPath);
			using (FileStream output = File.Create(outPath)) {
				GZipHeader header = new GZipHeader();
				header.Name = Path.GetFileName(inPath);
				header.OS = GZipHeader.Unix;
				GZipUtils.WriteGZipHeader(output, header);
				Encoder encoder = new Encoder(output);
				int index = 0;
				// A do-while, so that an empty input still gets one Encode call of length 0 marked
				// final, which gives the stream its last block.
				do {
					int length = Math.Min(Encoder.MaxEncodeLength, data.Length - index);
					// Each call gets at most Encoder.MaxEncodeLength bytes, and only the call that
					// reaches data.Length passes true for the final block.
					encoder.Encode(data, index, length, index + length == data.Length);
					index += length;
				} while (index < data.Length);
				// The trailer follows the last block directly and holds the CRC-32 and length of
				// the whole uncompressed input.
				GZipUtils.WriteCrcAndISize(output, GZipUtils.Crc(data), (uint)data.Length);
			}
		}

		private static bool Decompress(string inPath, string outPath) {
			using (FileStream input = File.OpenRead(inPath))
			using (FileStream output = File.Create(outPath)) {
				// The header is read here to move the stream past it, so the Decoder starts at the
				// first Deflate byte of the same stream.
				GZipUtils.ReadGZipInfo(input);
				Decoder decoder = new Decoder(input);
				byte[] buffer = new byte[65536];
				uint crc = GZipUtils.Crc32Start;
				uint size = 0;
				int read;
				while ((read = decoder.Read(buffer, 0, buffer.Length)) > 0) {
					output.Write(buffer, 0, read);
					// The CRC is carried across chunks by passing the previous value back in; size
					// is a uint, so past 4 GiB it wraps, as the gzip length field does.
					crc = GZipUtils.Crc(buffer, 0, read, crc);
					size += (uint)read;
				}
				uint expectedCrc, expectedSize;
				// The trailer is read from the same stream, right where the Decoder stopped after
				// returning 0.
				GZipUtils.ReadCrcAndISize(input, out expectedCrc, out expectedSize);
				if (crc != expectedCrc || size != expectedSize) {
					Console.Error.WriteLine("CRC or size does not match the trailer");
					return false;
				}
			}
			return true;
		}
	}
}
