// Stand-in for Windows.Storage, its Streams and Windows.Data.Xml.Dom: real files and global::System.Xml behind the platform's types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            string file = global::System.IO.Path.Combine(Path, name);
            if (!File.Exists(file))
                return new AsyncOperation<StorageFile>(Task.FromException<StorageFile>(new FileNotFoundException("No such file", file)));
            return AsyncOperation<StorageFile>.FromResult(new StorageFile(file));
        }
    }

    public sealed class StorageFile
    {
        private readonly string path;

        internal StorageFile(string path)
        {
            this.path = path;
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            // The access mode is ignored and the file always opens read-only, so a write through
            // the returned stream fails, unlike the platform, which opens the file for writing
            // when asked for ReadWrite.
            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return AsyncOperation<IRandomAccessStream>.FromResult(new InMemoryRandomAccessStream(stream));
        }
    }

    public sealed class ApplicationData
    {
        /// <summary>
        /// Names the folder that stands for the app's local folder, instead of one under the user's local application data.
        /// </summary>
        public const string LocalFolderVariable = "WINDOWS_STUB_LOCAL_FOLDER";

        private static readonly ApplicationData current = new ApplicationData();

        public static ApplicationData Current { get { return current; } }

        public StorageFolder LocalFolder
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(LocalFolderVariable);
                if (string.IsNullOrEmpty(path))
                    path = global::System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        global::System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            }
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IInputStream : IDisposable
    {
        Stream AsStreamForRead();
    }

    public interface IOutputStream : IDisposable
    {
        Stream AsStreamForWrite();
    }

    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
        ulong Size { get; }
        IInputStream GetInputStreamAt(ulong position);
        IOutputStream GetOutputStreamAt(ulong position);
    }

    /// <summary>
    /// A random-access stream over a memory stream, or over the file stream that StorageFile opens.
    /// </summary>
    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        private readonly Stream stream;

        public InMemoryRandomAccessStream() : this(new MemoryStream())
        {
        }

        internal InMemoryRandomAccessStream(Stream stream)
        {
            this.stream = stream;
        }

        public ulong Size { get { return (ulong)stream.Length; } }

        public IInputStream GetInputStreamAt(ulong position)
        {
            // Moves the one shared position and returns this same object, so streams taken at
            // different positions are not independent, unlike the platform, where each call gives
            // a separate stream.
            stream.Position = (long)position;
            return this;
        }

        public IOutputStream GetOutputStreamAt(ulong position)
        {
            stream.Position = (long)position;
            return this;
        }

        public Stream AsStreamForRead() { return stream; }
        public Stream AsStreamForWrite() { return stream; }
        public void Dispose() { stream.Dispose(); }
    }

    public sealed class DataReader
    {
        private readonly IInputStream input;
        private readonly MemoryStream loaded = new MemoryStream();

        public DataReader(IInputStream inputStream)
        {
            input = inputStream;
        }

        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            byte[] buffer = new byte[count];
            int total = 0, read;
            while (total < count && (read = input.AsStreamForRead().Read(buffer, total, (int)count - total)) > 0)
                total += read;
            long position = loaded.Position;
            loaded.Seek(0, SeekOrigin.End);
            loaded.Write(buffer, 0, total);
            loaded.Position = position;
            return AsyncOperation<uint>.FromResult((uint)total);
        }

        /// <summary>
        /// Reads <paramref name="codeUnitCount"/> loaded bytes as UTF-8.
        /// </summary>
        public string ReadString(uint codeUnitCount)
        {
            // When fewer bytes are loaded than asked for, this returns what there is without
            // error, whereas the platform's reader throws.
            byte[] bytes = new byte[codeUnitCount];
            int read = loaded.Read(bytes, 0, bytes.Length);
            return new UTF8Encoding(false).GetString(bytes, 0, read).TrimStart('\uFEFF');
        }
    }

    public sealed class DataWriter
    {
        private readonly IOutputStream output;
        private readonly MemoryStream pending = new MemoryStream();

        public DataWriter(IOutputStream outputStream)
        {
            output = outputStream;
        }

        public void WriteBytes(byte[] value)
        {
            pending.Write(value, 0, value.Length);
        }

        public IAsyncOperation<uint> StoreAsync()
        {
            Stream stream = output.AsStreamForWrite();
            pending.WriteTo(stream);
            stream.Flush();
            uint stored = (uint)pending.Length;
            pending.SetLength(0);
            return AsyncOperation<uint>.FromResult(stored);
        }
    }
}

namespace Windows.Storage.Pickers
{
    internal static class NamespaceMarker { }
}

namespace Windows.Storage.FileProperties
{
    internal static class NamespaceMarker { }
}

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        string NodeName { get; }
        object NodeValue { get; }
        IXmlNode FirstChild { get; }
        XmlNodeList ChildNodes { get; }
        XmlNamedNodeMap Attributes { get; }
        bool HasChildNodes();
    }

    public sealed class XmlNodeList : IEnumerable<IXmlNode>
    {
        private readonly List<IXmlNode> nodes;

        internal XmlNodeList(IEnumerable nodes)
        {
            this.nodes = nodes.Cast<global::System.Xml.XmlNode>().Select(XmlNode.Wrap).ToList();
        }

        public IEnumerator<IXmlNode> GetEnumerator() { return nodes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class XmlNamedNodeMap : IEnumerable<IXmlNode>
    {
        private readonly XmlNodeList nodes;

        internal XmlNamedNodeMap(global::System.Xml.XmlAttributeCollection attributes)
        {
            nodes = new XmlNodeList(attributes);
        }

        public IEnumerator<IXmlNode> GetEnumerator() { return nodes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal sealed class XmlNode : IXmlNode
    {
        private readonly global::System.Xml.XmlNode node;

        private XmlNode(global::System.Xml.XmlNode node)
        {
            this.node = node;
        }

        internal static IXmlNode Wrap(global::System.Xml.XmlNode node)
        {
            return node == null ? null : new XmlNode(node);
        }

        public string NodeName { get { return node.Name; } }
        public object NodeValue { get { return node.Value; } }
        public IXmlNode FirstChild { get { return Wrap(node.FirstChild); } }
        public XmlNodeList ChildNodes { get { return new XmlNodeList(node.ChildNodes); } }
        public XmlNamedNodeMap Attributes { get { return node.Attributes == null ? null : new XmlNamedNodeMap(node.Attributes); } }
        public bool HasChildNodes() { return node.HasChildNodes; }
    }

    public sealed class XmlDocument
    {
        private readonly global::System.Xml.XmlDocument document = new global::System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            document.LoadXml(xml);
        }

        public XmlNodeList SelectNodes(string xpath)
        {
            return new XmlNodeList(document.SelectNodes(xpath));
        }
    }
}
