// Tests of the GZip header, trailer and CRC-32, checked against System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DeflateLib;
using Xunit;

namespace DeflateLib.Tests
{
	public class GZipTests
	{
		/// <summary>
		/// The header CRC covers every header byte before the CRC16 field, so the header is first
		/// written with a placeholder to find those bytes; the same fields give the same value on
		/// every call.
		/// </summary>
		private static GZipHeader FullHeader()
		{
			GZipHeader header = new GZipHeader();
			header.Name = "notes.txt";
			header.Comment = "a comment";
			header.Text = "";
			header.ModificationTime = 1700000000;
			header.OS = GZipHeader.Unix;
			header.Extra = new[] {
				new GZipExtra { SI1 = (byte)'A', SI2 = (byte)'p', Data = new byte[] { 1, 2, 3 } },
				new GZipExtra { SI1 = (byte)'x', SI2 = (byte)'y', Data = new byte[0] },
			};
			header.Crc16 = 0;
			MemoryStream written = new MemoryStream();
			GZipUtils.WriteGZipHeader(written, header);
			// The cast to ushort keeps the low 16 bits of the CRC-32 of those bytes.
			header.Crc16 = (ushort)GZipUtils.Crc(written.ToArray(), 0, (int)written.Length - 2);
			return header;
		}

		[Fact]
		public void Header_DataAndTrailer_RoundTripAndDotNetReadsThem()
		{
			byte[] data = DeflateTests.Text(50000, 9);
			MemoryStream file = new MemoryStream();
			GZipUtils.WriteGZipHeader(file, FullHeader());
			Encoder encoder = new Encoder(file);
			// The 50000 bytes go in as a 32768-byte block, then a final block of 17232.
			encoder.Encode(data, 0, 32768, false);
			encoder.Encode(data, 32768, data.Length - 32768, true);
			GZipUtils.WriteCrcAndISize(file, GZipUtils.Crc(data), (uint)data.Length);

			// .NET's GZipStream must accept the header, the data and the trailer written here.
			using (GZipStream gz = new GZipStream(new MemoryStream(file.ToArray()), CompressionMode.Decompress))
			using (MemoryStream result = new MemoryStream())
			{
				gz.CopyTo(result);
				Assert.Equal(data, result.ToArray());
			}

			file.Position = 0;
			GZipHeader read = GZipUtils.ReadGZipInfo(file);
			GZipHeader expected = FullHeader();
			Assert.Equal(expected.Name, read.Name);
			Assert.Equal(expected.Comment, read.Comment);
			Assert.NotNull(read.Text);
			Assert.Equal(expected.Crc16, read.Crc16);
			Assert.Equal(expected.ModificationTime, read.ModificationTime);
			Assert.Equal(GZipHeader.Unix, read.OS);
			Assert.Equal(GZipHeader.DeflateCompressionMethod, read.CompressMethod);
			Assert.Equal(new byte[] { 1, 2, 3 }, read.Extra[0].Data);
			Assert.Equal((byte)'y', read.Extra[1].SI2);

			// The Decoder starts where ReadGZipInfo left the stream, and because it reads one byte
			// at a time it stops right at the trailer, so ReadCrcAndISize finds the trailer next.
			Decoder decoder = new Decoder(file);
			byte[] decoded = new byte[60000];
			// All 50000 bytes come back in one Read into a 60000-byte buffer.
			Assert.Equal(data.Length, decoder.Read(decoded, 0, decoded.Length));
			uint crc, size;
			GZipUtils.ReadCrcAndISize(file, out crc, out size);
			Assert.Equal(GZipUtils.Crc(data), crc);
			Assert.Equal((uint)data.Length, size);
		}

		[Fact]
		public void ReadsWhatDotNetWrites_WithoutOptionalFields()
		{
			MemoryStream file = new MemoryStream();
			using (GZipStream gz = new GZipStream(file, CompressionLevel.Fastest, true))
				gz.Write(new byte[] { 1, 2, 3 }, 0, 3);
			file.Position = 0;
			// .NET writes none of the optional fields, so each one reads back as null.
			GZipHeader header = GZipUtils.ReadGZipInfo(file);
			Assert.Null(header.Name);
			Assert.Null(header.Extra);
			Assert.Null(header.Crc16);
			Assert.Null(header.Text);
		}

		[Fact]
		public void Crc32_KnownValueAndContinuation()
		{
			byte[] check = Encoding.ASCII.GetBytes("123456789");
			// 0xCBF43926 is the standard CRC-32 check value of the ASCII digits 1 to 9.
			Assert.Equal(0xCBF43926u, GZipUtils.Crc(check));
			// The CRC of the first 4 bytes, passed in as the start value, continues over the last
			// 5 bytes to the same result.
			Assert.Equal(GZipUtils.Crc(check), GZipUtils.Crc(check, 4, 5, GZipUtils.Crc(check, 0, 4)));
			// The CRC of no bytes is 0.
			Assert.Equal(0u, GZipUtils.Crc(new byte[0]));
		}

		[Fact]
		public void InvalidHeadersAreRefused()
		{
			// Refused in turn: a second magic byte of 0x8c instead of 0x8b; FLG 8 (FNAME) with a
			// name that has no terminating zero; FLG 4 (FEXTRA) with XLEN 6, whose subfield claims
			// 5 data bytes where only 2 remain.
			Assert.Throws<GZipException>(() => GZipUtils.ReadGZipInfo(new MemoryStream(new byte[] { 0x1f, 0x8c, 8, 0, 0, 0, 0, 0, 0, 3 })));
			Assert.Throws<GZipException>(() => GZipUtils.ReadGZipInfo(new MemoryStream(new byte[] { 0x1f, 0x8b, 8, 8, 0, 0, 0, 0, 0, 3, (byte)'a' })));
			Assert.Throws<GZipException>(() => GZipUtils.ReadGZipInfo(new MemoryStream(new byte[] { 0x1f, 0x8b, 8, 4, 0, 0, 0, 0, 0, 3, 6, 0, 1, 2, 5, 0, 0, 0 })));

			GZipHeader header = new GZipHeader();
			header.Name = "caf\u00e9";
			Assert.Throws<ArgumentException>(() => GZipUtils.WriteGZipHeader(new MemoryStream(), header));
			header = new GZipHeader();
			// Subfield data of 0x10000 bytes cannot fit in the 16-bit subfield length.
			header.Extra = new[] { new GZipExtra { Data = new byte[0x10000] } };
			Assert.Throws<ArgumentException>(() => GZipUtils.WriteGZipHeader(new MemoryStream(), header));
		}
	}
}
