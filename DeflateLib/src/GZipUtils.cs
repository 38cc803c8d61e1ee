using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DeflateLib {
	/// <summary>
	/// Class to help process GZIP containers
	/// </summary>
	public class GZipHeader {
		/// <summary>
		/// Since this class right now supports only Deflate and Store archives this is the default method
		/// </summary>
		public const int DeflateCompressionMethod = 8;
		/// <summary>
		/// This flag is here to distinguish the data compressed with the maximum (up to the slowest) ratio
		/// </summary>
		public const int DeflateMaxComressionExtraFlag = 2;
		/// <summary>
		/// This flag is here to distinguish the data compressed with the fastest ratio
		/// </summary>
		public const int DeflateFastComressionExtraFlag = 4;
		public const int FatOS = 0;
		public const int AmigaOS = 1;
		public const int VmsOS = 2;
		public const int Unix = 3;
		public const int VmCmsOS = 4;
		public const int AtariTOS = 5;
		public const int HpfsOS = 6;
		public const int MacintoshOS = 7;
		public const int ZSystemOS = 8;
		public const int CpMOS = 9;
		public const int Tops20OS = 10;
		public const int NtfsOS = 11;
		public const int QDOS = 12;
		public const int AcornOS = 13;
		public const int UnknownOS = 255;
		/// <summary>
		/// The <see cref="byte"/> code that defines witch archive is in the file.
		/// It is probably DeflateCompressionMethod but can have another meaning.
		/// </summary>
		private Byte cm = DeflateCompressionMethod;
		/// <summary>
		/// Is the <see cref="Text"/> field set and is now the text part of the stream?
		/// </summary>
		private String ftext;
		/// <summary>
		/// The array of the additional informations writted in the <see cref="GZipExtra"/> object.
		/// </summary>
		private GZipExtra[] fextra;
		/// <summary>
		/// How did the file was called?
		/// </summary>
		private string fname;
		/// <summary>
		/// The additional comment in the file about this file
		/// </summary>
		private string fcomment;
		/// <summary>
		/// The modification time
		/// </summary>
		private UInt32 mtime;
		/// <summary>
		/// Some additional extra flag to improve performance of the compression
		/// </summary>
		private Byte xfl;
		/// <summary>
		/// The OS flag can be some number in the <see cref="GZipHeader"/> for some more informations,
		/// In most cases this will be UnknownOS.
		/// </summary>
		private Byte os = UnknownOS;
		/// <summary>
		/// The compression method
		/// </summary>
		/// <value>The compress method.</value>
		public Byte CompressMethod { get { return this.cm; } set { this.cm = value; } }
		public String Text { get { return this.ftext; } set { this.ftext = value; } }
		private UInt16? fhcrc16 = null;
		public UInt16? Crc16 { get { return this.fhcrc16; } set { this.fhcrc16 = value; } }
		public GZipExtra[] Extra { get { return this.fextra; } set { this.fextra = value; } }
		public String Name { get { return this.fname; } set { this.fname = value; } }
		public String Comment { get { return this.fcomment; } set { this.fcomment = value; } }
		public UInt32 ModificationTime { get { return this.mtime; } set { this.mtime = value; } }
		public Byte ExtraFlags { get { return this.xfl; } set { xfl = value; } }
		public Byte OS { get { return this.os; } set { this.os = value; } }
	}
	/// <summary>
	/// Some utilities to handle GZIP format
	/// </summary>
	public static class GZipUtils {
		private const Byte ID1 = 0x1f;
		private const Byte ID2 = 0x8b;

		private const Byte TextFlag = 0x01;
		private const Byte HcrcFlag = 0x02;
		private const Byte ExtraFlag = 0x04;
		private const Byte NameFlag = 0x08;
		private const Byte CommentFlag = 0x10;
		/// <summary>
		/// The default generated crc is 32 bits of 0
		/// </summary>
		public const uint Crc32Start = 0x00000000;
		private static UInt32[] CrcTable;

		public static void WriteGZipHeader(Stream stream, GZipHeader header) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			if (header == null)
				throw new ArgumentNullException("header");
			if (!IsValidString(header.Name))
				throw new ArgumentException("Invalid Name field in info");
			if (!IsValidString(header.Comment))
				throw new ArgumentException("Invalid Comment field in info");
			int extraLen = 0;
			#region Calculate extra length
			if (header.Extra != null) {
				int totalExtra = 0;
				for (int i = 0; i < header.Extra.Length; i++) {
					if (header.Extra[i].Data == null)
						throw new ArgumentException("Invalid extra data in info");
					int dlen = header.Extra[i].Data.Length;
					if (dlen > 0xffff)
						throw new ArgumentException("One of data items in info is too big");
					totalExtra = checked(totalExtra + 4 + dlen);
				}
				if (totalExtra > 0xffff)
					throw new ArgumentException("Data in info is too big");
				extraLen = totalExtra;
			}
			#endregion
			byte flags = 0;
			#region Set flags
			if (header.Text != null)
				flags |= TextFlag;
			if (header.Crc16 != null)
				flags |= HcrcFlag;
			if (header.Extra != null)
				flags |= ExtraFlag;
			if (header.Name != null)
				flags |= NameFlag;
			if (header.Comment != null)
				flags |= CommentFlag;
			#endregion
			#region Write header
			byte[] magicWithMethod = new byte[] {
				ID1,
				ID2,
				header.CompressMethod,
				flags,
				(byte)(header.ModificationTime),
				(byte)(header.ModificationTime >> 8),
				(byte)(header.ModificationTime >> 16),
				(byte)(header.ModificationTime >> 24),
				header.ExtraFlags,
				header.OS
			};
			stream.Write(magicWithMethod, 0, magicWithMethod.Length);
			#region Extra data
			if (header.Extra != null) {
				//LE length
				stream.WriteByte((byte)extraLen);
				stream.WriteByte((byte)(extraLen >> 8));
				for (int i = 0; i < header.Extra.Length; i++) {
					//2-byte id
					stream.WriteByte(header.Extra[i].SI1);
					stream.WriteByte(header.Extra[i].SI2);
					byte[] data = header.Extra[i].Data;
					//LE length
					stream.WriteByte((byte)data.Length);
					stream.WriteByte((byte)(data.Length >> 8));
					//Data
					stream.Write(data, 0, data.Length);
				}
			} 
			#endregion
			#region File name
			if (header.Name != null) {
				//0-terminater string with name
				byte[] fileName = ToZeroTerminated(header.Name);
				stream.Write(fileName, 0, fileName.Length);
			} 
			#endregion
			#region File comment
			if (header.Comment != null) {
				//0-terminated string with comment
				byte[] fileComment = ToZeroTerminated(header.Comment);
				stream.Write(fileComment, 0, fileComment.Length);
			} 
			#endregion
			if (header.Crc16 != null) {
				stream.WriteByte((byte)header.Crc16.Value);
				stream.WriteByte((byte)(header.Crc16.Value >> 8));
			}
			#endregion
		}
		/// <summary>
		/// Writes the length and the file CRC32 to the stream
		/// </summary>
		/// <param name="stream">buffer</param>
		/// <param name="crc">crc32</param>
		/// <param name="iSize">length</param>
		public static void WriteCrcAndISize(Stream stream, uint crc, uint iSize) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			byte[] crcWithISize = new byte[] {
				(byte)(crc),
				(byte)(crc >> 8),
				(byte)(crc >> 16),
				(byte)(crc >> 24),
				(byte)(iSize),
				(byte)(iSize >> 8),
				(byte)(iSize >> 16),
				(byte)(iSize >> 24)
			};
			stream.Write(crcWithISize, 0, crcWithISize.Length);
		}
		/// <summary>
		/// Converts a string with the <see cref="GZipUtils.IsValidString"/> characters to a 0-terminated byte array.
		/// </summary>
		/// <param name="s">string to write</param>
		/// <returns>the 8-ascii-encoded byte array</returns>
		private static byte[] ToZeroTerminated(string s) {
			byte[] buf = new byte[s.Length + 1];
			for (int i = 0; i < s.Length; i++)
				buf[i] = (byte)s[i];
			return buf;
		}
		/// <summary>
		/// Checks if the string have codes in range 1..127 or is null or empty. It is all that GZIP format need.
		/// </summary>
		/// <param name="s">string of check</param>
		/// <returns>whether is the string valid</returns>
		private static bool IsValidString(string s) {
			if (string.IsNullOrEmpty(s))
				return true;
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == 0 || s[i] > 0x7f)
					return false;
			}
			return true;
		}
		/// <summary>
		/// Reads info from the stream
		/// </summary>
		/// <param name="stream">buffer</param>
		/// <returns>gzip info</returns>
		public static GZipHeader ReadGZipInfo(Stream stream)  {
			if (stream == null)
				throw new ArgumentNullException("stream");
			//Starting fields
			Byte[] buf = ReadExact(stream, 10);
			if (buf[0] != ID1 || buf[1] != ID2)
				throw new GZipException("Invalid GZIP header ID");
			GZipHeader result = new GZipHeader();
			result.CompressMethod = buf[2];
			result.ExtraFlags = buf[8];
			result.ModificationTime = (UInt32)(buf[4] | (buf[5] << 8) | (buf[6] << 16) | (buf[7] << 24));
			result.OS = buf[9];
			Byte flags = buf[3];
			if ((flags & TextFlag) != 0)
				result.Text = String.Empty;
			//Additional stuff
			if ((flags & ExtraFlag) != 0) {
				List<GZipExtra> extraItems = new List<GZipExtra>();
				buf = ReadExact(stream, 2);
				int remainingExtraLength = buf[0] | (buf[1] << 8);
				int ptr = 0;
				while (ptr<remainingExtraLength) {
					buf = ReadExact(stream, 4);
					ptr += 4;
					GZipExtra ei = new GZipExtra();
					ei.SI1 = buf[0];
					ei.SI2 = buf[1];
					int len = buf[2] | (buf[3] << 8);
					if (ptr + len > remainingExtraLength)
						throw new GZipException("Invalid GZIP extra data");
					//Reading exactly len bytes
					ei.Data = ReadExact(stream, len);
					//Add the item to the collection
					extraItems.Add(ei);
					ptr += len;
				} 
				result.Extra = extraItems.ToArray();
			}
			if ((flags & NameFlag) != 0) {
				result.Name = ReadZeroTerminated(stream);
			}
			if ((flags & CommentFlag) != 0) {
				result.Comment = ReadZeroTerminated(stream);
			}
			if ((flags & HcrcFlag) != 0) {
				buf = ReadExact(stream, 2);
				result.Crc16 = (UInt16)(buf[0] + (buf[1] << 8));
			}
			return result;
		}
		/// <summary>
		/// Read exactly <paramref name="length"/> bytes from the stream.
		/// </summary>
		/// <param name="stream">buffer</param>
		/// <param name="length">the length of a data to must be read</param>
		/// <returns>the bytes read</returns>
		/// <exception cref="GZipException">Reached unexpected end of stream</exception>
		private static byte[] ReadExact(Stream stream, int length) {
			if (length == 0)
				return new byte[] {};
			byte[] result = new byte[length];
			int actual = 0;
			while (actual < length) {
				int read = stream.Read(result, actual, length - actual);
				if (read <= 0)
					throw new GZipException("Unexpected end of stream");
				actual += read;
			}
			return result;
		}
		/// <summary>
		/// Reads a 0-terminated string from a stream
		/// </summary>
		/// <param name="stream">stream reading from</param>
		/// <returns>The string read</returns>
		private static string ReadZeroTerminated(Stream stream) {
			StringBuilder sb = new StringBuilder();
			for (int read = stream.ReadByte(); read != 0; read = stream.ReadByte()) {
				if (read < 0)
					throw new GZipException("Unexpected end of stream");
				sb.Append((char)read);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Reads CRC and File Size from a stream in format used by GZIP
		/// </summary>
		/// <param name="stream">buffer</param>
		/// <param name="crc">crc32</param>
		/// <param name="iSize">file length</param>
		public static void ReadCrcAndISize(Stream stream, out uint crc, out uint iSize) {
			if (stream == null)
				throw new ArgumentNullException("stream");
			Byte[] rec = ReadExact(stream, 8);
			crc = (uint)(rec[0] + (rec[1] << 8) + (rec[2] << 16) + (rec[3] << 24));
			iSize = (uint)(rec[4] + (rec[5] << 8) + (rec[6] << 16) + (rec[7] << 24));
		}
		/// <summary>
		/// Calculates a GZip crc32 for data array
		/// </summary>
		/// <param name="data">byte array</param>
		public static uint Crc(byte[] data) {
			return Crc(data,0,data.Length);
		}
		/// <summary>
		/// Calculates a GZip crc32 for data array
		/// </summary>
		/// <param name="data">byte array</param>
		/// <param name="index">index array start</param>
		/// <param name="length">length of array to calculate</param>
		public static uint Crc(byte[] data, int index, int length) {
			return Crc(data, index, length, Crc32Start);
		}
		/// <summary>
		/// Calculates a GZip crc32 for data array
		/// </summary>
		/// <param name="data">byte array</param>
		/// <param name="index">index array start</param>
		/// <param name="length">length of array to calculate</param>
		/// <param name="crc">Previous crc32 to continue</param>
		public static uint Crc(byte[] data, int index, int length, uint crc) {
			UInt32 result = crc ^ 0xffffffff;
			for (int i = 0; i < length; i++) {
				result = CrcTable[(result ^ data[index++]) & 0xff] ^ (result >> 8);
			}
			return result ^ 0xffffffff;
		}
		/// <summary>
		/// Generates the crc table for gzip
		/// </summary>
		static GZipUtils() {
			CrcTable = new UInt32[256];
			for (int i = 0; i < 256; i++) {
				UInt32 c = (UInt32)i;
				for (int k = 0; k < 8; k++) {
					if ((c & 1) != 0)
						c = 0xedb88320 ^ (c >> 1);
					else
						c = c >> 1;
				}
				CrcTable[i] = c;
			}
		}
	}
	public class GZipException : Exception {
		public GZipException(String message) : base(message) {
		}
	}
}
