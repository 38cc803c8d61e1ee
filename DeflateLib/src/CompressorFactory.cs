/*
 * Abstract source of ICompressor instances. The static Default is set once to an
 * LZ77CompressorFactory, and a second factory yields CharSequenceCompressor objects.
 */
namespace DeflateLib
{
	public abstract class CompressorFactory
	{
		public abstract ICompressor CreateCompressor();

		public static readonly CompressorFactory Default;

		static CompressorFactory()
		{
			Default = new LZ77CompressorFactory();
		}
	}

	internal class CharSequenceCompressorFactory : CompressorFactory
	{
		public override ICompressor CreateCompressor()
		{
			return new CharSequenceCompressor();
		}
	}
}
