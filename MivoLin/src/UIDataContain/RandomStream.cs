/*
 * An IRandomAccessStream over a .NET Stream, so that bytes held in a MemoryStream can be handed to
 * BitmapImage.SetSource; reading and writing both start at the position asked for.
 */
using System.IO;
using Windows.Storage.Streams;

namespace MivoLin.UIDataContain
{
    public class RandomStream : IRandomAccessStream
    {
        private Stream _Stream;

        public RandomStream(Stream stream)
        {
            _Stream = stream;
        }

        public ulong Size
        {
            get { return (ulong)_Stream.Length; }
        }

        public IInputStream GetInputStreamAt(ulong position)
        {
            _Stream.Position = (long)position;
            return this;
        }

        public IOutputStream GetOutputStreamAt(ulong position)
        {
            _Stream.Position = (long)position;
            return this;
        }

        public Stream AsStreamForRead()
        {
            return _Stream;
        }

        public Stream AsStreamForWrite()
        {
            return _Stream;
        }

        public void Dispose()
        {
            _Stream.Dispose();
        }
    }
}
