// Tests of the Deflate encoder, the two decoders and the compressors, checked against System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using DeflateLib;
using Xunit;

namespace DeflateLib.Tests
{
	public class DeflateTests
	{
		/// <summary>
		/// Random words from a fixed list with a fixed seed, so the same arguments always give the
		/// same compressible text; the builder may overshoot, so it is cut to exactly length bytes.
		/// </summary>
		internal static byte[] Text(int length, int seed = 1)
		{
			string[] words = { "deflate ", "stream ", "block ", "huffman ", "tree ", "the ", "a ", "of ", "distance ", "length ", "literal\n" };
			Random random = new Random(seed);
			StringBuilder sb = new StringBuilder();
			while (sb.Length < length)
				sb.Append(words[random.Next(words.Length)]);
			return Encoding.ASCII.GetBytes(sb.ToString(0, length));
		}

		/// <summary>
		/// Seed 7 is fixed, so two calls with the same length return identical bytes, and the tests
		/// use that to build noise that repeats exactly.
		/// </summary>
		internal static byte[] Noise(int length)
		{
			byte[] data = new byte[length];
			new Random(7).NextBytes(data);
			return data;
		}

		/// <summary>
		/// Decodes with .NET's DeflateStream, a reader that does not share any code with this
		/// library.
		/// </summary>
		internal static byte[] Inflate(byte[] deflated)
		{
			using (DeflateStream ds = new DeflateStream(new MemoryStream(deflated), CompressionMode.Decompress))
			using (MemoryStream result = new MemoryStream())
			{
				ds.CopyTo(result);
				return result.ToArray();
			}
		}

		/// <summary>
		/// The DeflateStream is disposed before ToArray, so its last block is flushed into result;
		/// result is left open so it can still be read.
		/// </summary>
		internal static byte[] DeflateWithDotNet(byte[] data)
		{
			MemoryStream result = new MemoryStream();
			using (DeflateStream ds = new DeflateStream(result, CompressionLevel.Optimal, true))
				ds.Write(data, 0, data.Length);
			return result.ToArray();
		}

		/// <summary>
		/// The chunk size sets how the output is split across Read calls, and a 0 from Read ends
		/// the loop.
		/// </summary>
		private static byte[] ReadAll(Decoder decoder, int chunk)
		{
			MemoryStream result = new MemoryStream();
			byte[] buffer = new byte[chunk];
			int read;
			while ((read = decoder.Read(buffer, 0, chunk)) > 0)
				result.Write(buffer, 0, read);
			return result.ToArray();
		}

		[Fact]
		public void Encode_SeveralBlocks_ChoosesDynamicStoredAndFixed()
		{
			// Repetitive text should become a dynamic block, random noise a stored block, and a
			// few bytes a fixed block; the types checked below are the Deflate BTYPE values 2, 0
			// and 1.
			byte[][] blocks = { Text(32768), Noise(20000), Encoding.ASCII.GetBytes("short block") };
			MemoryStream ms = new MemoryStream();
			Encoder encoder = new Encoder(ms);
			for (int i = 0; i < blocks.Length; i++)
				encoder.Encode(blocks[i], 0, blocks[i].Length, i == blocks.Length - 1);

			byte[] deflated = ms.ToArray();
			Assert.Equal(blocks.SelectMany(b => b).ToArray(), Inflate(deflated));
			// The bound is half of the text, plus the raw noise, plus 100 bytes: 16384 + 20000 +
			// 100 = 36484.
			Assert.True(deflated.Length < 32768 / 2 + 20000 + 100);

			DecoderWithDependenciesOutput decoder = new DecoderWithDependenciesOutput(new MemoryStream(deflated));
			int[] types = new int[blocks.Length];
			for (int i = 0; i < blocks.Length; i++)
			{
				// Reading one byte enters the next block, so the state then describes that block,
				// and Skip passes the rest of it.
				Assert.Equal(1, decoder.Read(new byte[1], 0, 1));
				DecoderWithDependenciesOutput.DecompressionState state = decoder.GetDecompressionState();
				types[i] = state.BlockType;
				Assert.Equal(i == blocks.Length - 1, state.IsBlockFinal);
				Assert.True(decoder.Skip(blocks[i].Length - 1));
			}
			Assert.Equal(new[] { 2, 0, 1 }, types);
			decoder.SkipToEnd();
			Assert.Null(decoder.GetDecompressionState());
		}

		[Fact]
		public void Encode_FindsRepeatsAcrossBlocks_UntilClearState()
		{
			byte[] text = Noise(4000);
			MemoryStream first = new MemoryStream();
			Encoder encoder = new Encoder(first);
			encoder.Encode(text, 0, text.Length, false);
			long afterFirst = first.Length;
			// The second copy of the same 4000 noise bytes costs under 100 bytes, because the
			// encoder still holds the first copy as history 4000 bytes back.
			encoder.Encode(text, 0, text.Length, false);
			Assert.True(first.Length - afterFirst < 100);

			// After ClearState that history is gone, so the third copy costs about as much as raw
			// noise, over 3900 bytes; Inflate must still decode all three copies.
			encoder.ClearState();
			long beforeThird = first.Length;
			encoder.Encode(text, 0, text.Length, true);
			Assert.True(first.Length - beforeThird > 3900);
			Assert.Equal(text.Concat(text).Concat(text).ToArray(), Inflate(first.ToArray()));
		}

		[Fact]
		public void Encode_RejectsTooLongBlocksAndShortCompressors()
		{
			Encoder encoder = new Encoder(new MemoryStream());
			// 32769 bytes is over the block limit, and index 5 plus 6 bytes runs past the 10-byte
			// array.
			Assert.Throws<ArgumentOutOfRangeException>(() => encoder.Encode(new byte[40000], 0, 32769, true));
			Assert.Throws<ArgumentException>(() => encoder.Encode(new byte[10], 5, 6, true));

			Encoder shortEncoder = new Encoder(new MemoryStream(), new ShortFactory());
			// ShortCompressor covers only one of the ten bytes, and Encode must refuse that.
			Assert.Throws<InvalidOperationException>(() => shortEncoder.Encode(new byte[10], 0, 10, true));
		}

		private class ShortFactory : CompressorFactory
		{
			public override ICompressor CreateCompressor() { return new ShortCompressor(); }
		}

		/// <summary>
		/// Ignores its history and returns a single literal, whatever length it is asked for.
		/// </summary>
		private class ShortCompressor : ICompressor
		{
			public void Initialize(byte[] data, int index, int length) { }

			public CompressedData Compress(byte[] data, int index, int length)
			{
				CompressedData cd = new CompressedData();
				cd.WriteByte(data[index]);
				return cd;
			}
		}

		[Fact]
		public void CopyAndSyncBlocks_AreReadByDotNet()
		{
			byte[] data = Text(3000);
			MemoryStream ms = new MemoryStream();
			Encoder encoder = new Encoder(ms);
			// Stored blocks of bytes 1 to 999; a sync block with these arguments must end in the
			// empty stored block 00 00 FF FF, which is LEN 0 followed by its ones' complement.
			encoder.Copy(data, 1, 999, false);
			encoder.WriteSyncBlock(true, false);
			Assert.Equal(new byte[] { 0, 0, 0xff, 0xff }, ms.ToArray().Skip((int)ms.Length - 4));

			encoder.Encode(data, 1000, 1000, false);
			encoder.WriteSyncBlock(false, false);
			encoder.Copy(data, 2000, 1000, false);
			encoder.WriteSyncBlock(true, true);

			// Inflate must see bytes 1 to 2999: 999 copied, 1000 encoded and 1000 copied.
			Assert.Equal(data.Skip(1).ToArray(), Inflate(ms.ToArray()));
			// A stored block's LEN field has 16 bits, so 0x10000 = 65536 bytes cannot fit in one.
			Assert.Throws<ArgumentOutOfRangeException>(() => encoder.Copy(new byte[70000], 0, 0x10000, true));

			// The block after a copy refers back past the copied bytes.
			byte[] text = Text(20000, 8);
			byte[] input = text.Concat(Noise(5000)).Concat(text).ToArray();
			ms = new MemoryStream();
			encoder = new Encoder(ms);
			encoder.Encode(input, 0, 20000, false);
			encoder.Copy(input, 20000, 5000, false);
			// The repeat of the text is 25000 bytes back, inside the 32768-byte window, so any
			// reference to it spans the 5000 copied bytes, and both decoders must resolve it.
			encoder.Encode(input, 25000, 20000, true);
			Assert.Equal(input, Inflate(ms.ToArray()));
			ms.Position = 0;
			Assert.Equal(input, ReadAll(new Decoder(ms), 4096));
		}

		[Fact]
		public void PresetDictionary_OnBothSides()
		{
			byte[] dictionary = Text(8000, 3);
			// data is 7900 bytes that also appear in the dictionary, followed by 1000 new ones.
			byte[] data = Text(8000, 3).Skip(100).Concat(Text(1000, 4)).ToArray();

			MemoryStream plain = new MemoryStream();
			new Encoder(plain).Encode(data, 0, data.Length, true);

			MemoryStream ms = new MemoryStream();
			Encoder encoder = new Encoder(ms);
			encoder.SetDictionary(dictionary, 0, dictionary.Length);
			encoder.Encode(data, 0, data.Length, true);
			// With the dictionary, most of data can refer back into it, so the result must be
			// under half the size of the plain encoding.
			Assert.True(ms.Length * 2 < plain.Length);

			ms.Position = 0;
			Decoder decoder = new Decoder(ms);
			decoder.SetDictionary(dictionary, 0, dictionary.Length);
			Assert.Equal(data, ReadAll(decoder, 4096));

			ms.Position = 0;
			// Without the dictionary, the Decoder gives no bytes at all.
			Assert.Empty(ReadAll(new Decoder(ms), 4096));
		}

		[Fact]
		public void Decoder_ReadsDotNetOutput_WithReadSkipAndSkipToEnd()
		{
			byte[] data = Text(100000, 5);
			byte[] deflated = DeflateWithDotNet(data);

			Assert.Equal(data, ReadAll(new Decoder(new MemoryStream(deflated)), 100));

			Decoder decoder = new Decoder(new MemoryStream(deflated));
			// Skip returns true when it passed that many bytes, and the next Read then starts at
			// byte 50001.
			Assert.True(decoder.Skip(50001));
			byte[] buffer = new byte[10];
			Assert.Equal(10, decoder.Read(buffer, 0, 10));
			Assert.Equal(data.Skip(50001).Take(10).ToArray(), buffer);
			decoder.SkipToEnd();
			Assert.Equal(0, decoder.Read(buffer, 0, 10));
			// 100001 is one more than the data holds, so Skip reports false.
			Assert.False(new Decoder(new MemoryStream(deflated)).Skip(100001));
		}

		[Fact]
		public void Decoder_OnShortInput_CarriesOnWhenTheRestArrives()
		{
			// The second copy of the noise refers back the whole window, so a step that is rolled
			// back must leave the oldest history as it was.
			byte[] data = Noise(32768).Concat(Noise(32768)).Concat(Text(3000, 6)).ToArray();
			MemoryStream encoded = new MemoryStream();
			Encoder encoder = new Encoder(encoded);
			encoder.Encode(data, 0, 32768, false);
			encoder.Encode(data, 32768, 32768, false);
			encoder.Copy(data, 65536, 3000, true);
			byte[] deflated = encoded.ToArray();

			MemoryStream input = new MemoryStream();
			Decoder decoder = new Decoder(input);
			MemoryStream result = new MemoryStream();
			byte[] buffer = new byte[777];
			// Each round adds 37 bytes at the end, then puts the position back where the Decoder
			// stopped, because writing to the MemoryStream moves the position to its end.
			for (int sent = 0; sent < deflated.Length; sent += 37)
			{
				long position = input.Position;
				input.Seek(0, SeekOrigin.End);
				input.Write(deflated, sent, Math.Min(37, deflated.Length - sent));
				input.Position = position;

				int read;
				// Read gives 0 once the input runs out, even in the middle of a block, and the
				// next round carries on from the step that was rolled back.
				while ((read = decoder.Read(buffer, 0, buffer.Length)) > 0)
					result.Write(buffer, 0, read);
			}
			Assert.Equal(data, result.ToArray());
			// The Decoder must have consumed every input byte and nothing beyond.
			Assert.Equal(deflated.Length, input.Position);
		}

		[Fact]
		public void Decoders_OnInvalidBlocks()
		{
			// 0x07 holds BFINAL 1 and BTYPE 3, a value Deflate reserves; Decoder returns 0 and
			// leaves the stream at 0, as if the block had not been read.
			MemoryStream badType = new MemoryStream(new byte[] { 0x07, 0, 0 });
			Assert.Equal(0, new Decoder(badType).Read(new byte[10], 0, 10));
			Assert.Equal(0, badType.Position);

			// A final stored block whose LEN and NLEN are both 5, so they are not ones'
			// complements of each other.
			byte[] badLength = { 0x01, 0x05, 0x00, 0x05, 0x00, 1, 2, 3, 4, 5 };
			Assert.Equal(0, new Decoder(new MemoryStream(badLength)).Read(new byte[10], 0, 10));
			// DecoderWithDependenciesOutput throws on both inputs where Decoder returns 0.
			Assert.Throws<DeflateLibException>(() => new DecoderWithDependenciesOutput(new MemoryStream(badLength)).Read(new byte[10], 0, 10));
			Assert.Throws<DeflateLibException>(() => new DecoderWithDependenciesOutput(new MemoryStream(new byte[] { 0x07, 0 })).Read(new byte[10], 0, 10));
		}

		[Fact]
		public void DecoderWithDependencies_ReportsReferencesBeforeTheOutput()
		{
			// sentence is 32 bytes long, so data is 96.
			byte[] sentence = Encoding.ASCII.GetBytes("The quick brown fox jumps over. ");
			byte[] data = sentence.Concat(sentence).Concat(sentence).ToArray();
			MemoryStream ms = new MemoryStream();
			new Encoder(ms).Encode(data, 0, data.Length, true);
			ms.Position = 0;

			DecoderWithDependenciesOutput decoder = new DecoderWithDependenciesOutput(ms);
			DecoderWithDependenciesOutput.DecompressionState state = decoder.GetDecompressionState();
			Assert.Equal(1, state.BlockType);
			Assert.True(state.IsBlockFinal);
			Assert.Equal(0, state.BlockBitPosition);
			// The block header is 3 bits, BFINAL and BTYPE, so the block data starts at bit 3.
			Assert.Equal(3, state.DataBitPosition);

			byte[] part;
			DecoderWithDependenciesOutput.PreviousDataDependency[] dependencies;
			decoder.ReadExact(sentence.Length, out part, out dependencies);
			Assert.Equal(sentence, part);
			// The first 32 bytes are all literals, so no dependencies are reported.
			Assert.Null(dependencies);

			// Asking for 1000 gives only the 64 bytes left; one match of distance 32 and length 64
			// = min(258, 96 - 32) covers them, and because the copy overlaps itself its Data is
			// only the 32 bytes it reads.
			decoder.ReadExact(1000, out part, out dependencies);
			Assert.Equal(data.Skip(sentence.Length).ToArray(), part);
			DecoderWithDependenciesOutput.PreviousDataDependency dependency = Assert.Single(dependencies);
			Assert.Equal(sentence.Length, dependency.Offset);
			Assert.Equal(2 * sentence.Length, dependency.Length);
			Assert.Equal(sentence, dependency.Data);
			Assert.Null(decoder.GetDecompressionState());
		}

		[Fact]
		public void CharSequenceCompressor_ThroughTheEncoder()
		{
			byte[] data = Encoding.ASCII.GetBytes("xyz-aaaaaaaaaaaaaaaaaaaaaaaab-abababababababababx-qrs");
			MemoryStream ms = new MemoryStream();
			Encoder encoder = new Encoder(ms, new CharSequenceCompressorFactory());
			encoder.Encode(data, 4, data.Length - 4, false);
			// A final block of length 0, with index equal to the array length, is accepted.
			encoder.Encode(data, data.Length, 0, true);
			Assert.Equal(data.Skip(4).ToArray(), Inflate(ms.ToArray()));
			Assert.True(ms.Length < data.Length - 4);
		}

		[Fact]
		public void CodeLengths_StayWithinTheLimit()
		{
			// Fibonacci counts make an unlimited Huffman tree 29 levels deep for 30 symbols, far
			// past the limit of 15.
			int[] counts = new int[30];
			counts[0] = counts[1] = 1;
			for (int i = 2; i < counts.Length; i++)
				counts[i] = counts[i - 1] + counts[i - 2];

			int[] lengths = PackageMergeAlgorithm.Compute(counts.Concat(new int[5]).ToArray(), 15);
			Assert.Equal(15, lengths.Max());
			Assert.All(lengths.Skip(30), l => Assert.Equal(0, l));
			// The Kraft sum of 2^-length is exactly 1, so the limited code is still complete; the
			// five zero counts get length 0.
			Assert.Equal(1.0, lengths.Take(30).Sum(l => Math.Pow(2, -l)), 9);
			// A single used symbol still gets length 1.
			Assert.Equal(new[] { 1, 0 }, PackageMergeAlgorithm.Compute(new[] { 5, 0 }, 7));
		}
	}
}
