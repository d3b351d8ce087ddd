/*
 * Reads and writes files under a source-data folder, or a stream given to the constructor. Each
 * file lookup tries the path from the working directory, then the same path behind a ../../../../
 * prefix. Text is read byte by byte through an ISO-8859-1 reader, or loaded whole with
 * File.ReadAllText, either directly or on a new thread that moves currentState to loading and then
 * done or failed. Binary data goes through BinaryReader and BinaryWriter, with a byte swap for
 * big-endian files. close releases whichever readers and writers are open.
 */
using System;
using System.IO;
using System.Text;

namespace tools.platform
{
	internal class myFile
	{
		public enum fileState
		{
			none,
			loading,
			done,
			failed
		}
		/// <summary>
		/// The loading thread writes this when a background load ends; callers poll it through
		/// getState.
		/// </summary>
		public fileState currentState;
		//
		public const int encodeTypeUnknown = 0;
		/// <summary>
		/// These are bit flags grouped by the masks. encodeMask8Bit covers ASCII, ISO and UTF-8,
		/// encodeMask16Bit covers both UTF-16 flags, and encodeMaskUnicode covers UTF-8 plus both
		/// UTF-16 flags.
		/// </summary>
		public const int encodeTypeAscii = 0x00000001;
		public const int encodeTypeIso = 0x00000002;
		public const int encodeTypeUTF8 = 0x00000008;
		public const int encodeTypeUTF16LE = 0x00000010;
		public const int encodeTypeUTF16BE = 0x00000020;
		public const int encodeMask8Bit = 0x000f;
		public const int encodeMask16Bit = 0x0070;
		public const int encodeMaskUnicode = 0x00f8;
		private int lastEncoding = encodeTypeUTF8;
		private const string charsetAscii = "US-ASCII";
		private const string charsetIso = "ISO-8859-1";
		private const string charsetUTF8 = "UTF-8";
		private const string charsetUTF16LE = "UTF-16LE";
		private const string charsetUTF16BE = "UTF-16BE";
		public string fileText;
		//
		private string fileName;
		private Stream srcStream;
		private StreamReader readStream;
		private StreamWriter writeStream;
		private BinaryReader dataReader;
		private BinaryWriter dataWriter;
		/// <summary>
		/// createDataReader or createDataWriter sets this, and every multi-byte read or write after
		/// that applies it.
		/// </summary>
		private bool bigEndian;

		//
		public myFile(string pathName, string fileName)
		{
			currentState = fileState.none;
			// ("models", "a.obj") gives source-data/models/a.obj, and a null path puts the file
			// directly in source-data.
			if (pathName == null)
				this.fileName = "source-data/" + fileName;
			else this.fileName = "source-data/" + pathName + "/" + fileName;
			srcStream = null;
		}
		public myFile(Stream fileStream)
		{
			currentState = fileState.none;
			// With no file name, exists returns false and text loading yields null; reads and
			// binary access use the stream instead.
			fileName = null;
			srcStream = fileStream;
		}
		//
		private bool create()
		{
			// An open writer is reused. The text file is created only at the prefixed location,
			// and a failure leaves writeStream null and returns false.
			if (writeStream != null)
				return true;

			try
			{
				writeStream = File.CreateText("../../../../" + fileName);
			}
			catch
			{
				writeStream = null;
			}
			return (writeStream != null);
		}
		private void open(bool forWriting)
		{
			// Writing goes through create and the file path. Reading prefers the constructor's
			// stream and otherwise tries both file locations.
			if (forWriting)
			{
				if (writeStream == null)
					create();
			}
			else if (readStream == null)
			{
				if (srcStream != null)
				{
					try
					{
						// The stream supplied to the constructor is used instead of the file name.
						// Each byte reads as one character of the same value, with no mark skipped.
						readStream = new StreamReader(srcStream, Encoding.GetEncoding(charsetIso), false);
					}
					catch
					{
						readStream = null;
					}
				}
				else if (fileName != null)
				{
					try
					{
						readStream = new StreamReader(fileName, Encoding.GetEncoding(charsetIso), false);
					}
					catch
					{
						try
						{
							readStream = new StreamReader("../../../../" + fileName, Encoding.GetEncoding(charsetIso), false);
						}
						catch
						{
							readStream = null;
						}
					}
				}
				else readStream = null;
			}
		}

		//
		private Action taskPostProcess;
		private bool taskForceUTF8;
		private void taskLoadText()
		{
			// postProcess runs before the state changes, so a caller that sees done also sees its
			// results. The state is judged from fileText after postProcess, so a postProcess that
			// clears fileText turns the load into failed.
			loadTextFromFile(taskForceUTF8);
			if (taskPostProcess != null)
				taskPostProcess();
			if (fileText == null)
				currentState = fileState.failed;
			else currentState = fileState.done;
		}

		//
		public static bool directoryExists(string pathName)
		{
			if (pathName == null)
				return false;
			// This uses the same two-location lookup as the instance methods, and a null argument
			// returns false.
			string fileName = "source-data/" + pathName;
			if (Directory.Exists(fileName))
				return true;
			if (Directory.Exists("../../../../" + fileName))
				return true;
			return false;
		}
		public static bool fileExists(string pathName, string fileName)
		{
			if (fileName == null)
				return false;
			string pathFile;
			if (pathName == null)
				pathFile = "source-data/" + fileName;
			else pathFile = "source-data/" + pathName + "/" + fileName;
			if (File.Exists(pathFile))
				return true;
			if (File.Exists("../../../../" + pathFile))
				return true;
			return false;
		}

		//
		public static string newStringEncoding(string theString, int srcEncoding, int dstEncoding)
		{
			if (theString == null)
				return theString;
			if (srcEncoding == dstEncoding)
				return theString;
			return theString;
		}
		public void dispose()
		{
			// Closing the readers and writers also closes the streams they wrap, including a
			// stream supplied to the constructor.
			close();
			srcStream = null;
			fileText = null;
		}

		public fileState getState()
		{
			return currentState;
		}
		public bool exists()
		{
			if (fileName == null)
				return false;
			if (File.Exists(fileName))
				return true;
			if (File.Exists("../../../../" + fileName))
				return true;
			return false;
		}
		public void close()
		{
			if (readStream != null)
			{
				readStream.Close();
				readStream.Dispose();
				readStream = null;
			}
			if (writeStream != null)
			{
				writeStream.Close();
				writeStream.Dispose();
				writeStream = null;
			}
			if (dataReader != null)
			{
				dataReader.Close();
				dataReader = null;
			}
			if (dataWriter != null)
			{
				dataWriter.Close();
				dataWriter = null;
			}
		}
		public int readByte()
		{
			open(false);
			if (readStream == null) return -1;
			// The reader maps each byte to the character of the same value, so this is the raw
			// byte, or -1 at end of stream.
			return readStream.Read();
		}
		public void writeByte(int value)
		{
			open(true);
			if (writeStream == null) return;
			// Pending text is flushed before the raw byte goes to the underlying stream, so the
			// byte lands after text written earlier.
			writeStream.Flush();
			writeStream.BaseStream.WriteByte((byte)value);
		}
		public void writeString(string value)
		{
			// Text goes through create, so it is written only to the prefixed location.
			if (!create())
				return;
			writeStream.Write(value);
		}
		//
		public int readBOM(int[] bytes)
		{
			int encoding = encodeTypeUTF8;
			int byte1 = 0, byte2 = 0, byte3 = 0;
			/*
UTF-8			=	efbbbf
UTF-16 (LE)		=	fffe
UTF-16 (BE)		=	feff
UTF-32 (LE)		=	fffe0000
UTF-32 (BE)		=	0000feff
UTF-7			=	2b2f763876
			*/
			encoding = encodeTypeIso;
			// The reader maps each byte to one char, so the values compared below are raw bytes,
			// and -1 at end of stream.
			open(false);
			if (readStream == null)
				return encoding;
			int pos = 0;
			byte1 = readStream.Read();
			pos++;
			byte2 = readStream.Read();
			pos++;
			// FF FE and FE FF are the UTF-16 marks. EF BB leads to a third read, and only EF BB BF
			// counts as UTF-8. Anything else leaves ISO with two or three bytes consumed.
			if (byte1 == 0xff && byte2 == 0xfe)
				encoding = encodeTypeUTF16LE;
			else if (byte1 == 0xfe && byte2 == 0xff)
				encoding = encodeTypeUTF16BE;
			else if (byte1 == 0xef && byte2 == 0xbb)
			{
				byte3 = readStream.Read();
				pos++;
				if (byte3 == 0xbf)
					encoding = encodeTypeUTF8;
			}
			if (bytes != null)
			{
				// When no mark is found, UTF-8 is reported and the consumed bytes are handed back,
				// ending in -1; a file starting "ab" gives {97, 98, -1}. The array needs room for
				// four entries, and bytes[0] = -1 means there is nothing to replay.
				if (encoding == encodeTypeIso)
				{	// Copy the just-read BOM to bytes, and return a simulated BOM.
					encoding = encodeTypeUTF8;	
					if (pos > 0)
						bytes[0] = byte1;
					if (pos > 1)
						bytes[1] = byte2;
					if (pos > 2)
						bytes[2] = byte3;
					bytes[pos] = -1;
				}
				else bytes[0] = -1;
			}
			return encoding;
		}
		public void loadTextFromFile(bool forceUTF8)
		{ 
			if (fileName == null)
			{
				fileText = null;
				return;
			}
			// A name ending in .xml, in any letter case, forces UTF-8. Otherwise ReadAllText
			// detects a byte order mark and uses UTF-8 when there is none.
			if (!forceUTF8)
				forceUTF8 = fileName.ToLower().EndsWith(".xml");
			try
			{
				if (forceUTF8)
					fileText = File.ReadAllText(fileName, Encoding.UTF8);
				else fileText = File.ReadAllText(fileName);
			}
			catch
			{
				try
				{
					if (forceUTF8)
						fileText = File.ReadAllText("../../../../" + fileName, Encoding.UTF8);
					else fileText = File.ReadAllText("../../../../" + fileName);
				}
				catch
				{
					// Failing at both locations leaves fileText null, which taskLoadText turns
					// into the failed state.
					fileText = null;
				}
			}
		}
		public void loadTextFromFile()
		{
			loadTextFromFile(false);
		}
		public int getEncoding()
		{
			return lastEncoding;
		}

		//
		public void beginLoadingText(Action postProcess, bool forceUTF8)
		{
			if (fileName == null)
				return;
			// The state becomes loading before the thread starts, so a poll right after this call
			// cannot see an older state. Without a file name nothing starts and the state is
			// unchanged.
			currentState = fileState.loading;
			taskPostProcess = postProcess;
			taskForceUTF8 = forceUTF8;
			mySystem.beginTaskInNewThread(taskLoadText);
		}

		//
		public bool createDataReader(bool bigEndian)
		{
			this.bigEndian = bigEndian;
			Stream fileStream;
			// The constructor's stream is used as it is. Otherwise the file is opened read-only at
			// one of the two locations, and false means neither could be opened.
			if (srcStream != null)
				fileStream = srcStream;
			else
			{
				try
				{
					fileStream = File.OpenRead(fileName);
				}
				catch
				{
					try
					{
						fileStream = File.OpenRead("../../../../" + fileName);
					}
					catch
					{
						fileStream = null;
					}
				}
			}
			if (fileStream == null)
				return false;
			dataReader = new BinaryReader(fileStream);
			if (dataReader == null)
				return false;
			return true;
		}
		public bool readDataBoolean()
		{
			int value = dataReader.ReadByte();
			return (value != 0);
		}
		public byte readDataByte()
		{
			return dataReader.ReadByte();
		}
		public int readDataUByte()
		{
			int value = dataReader.ReadByte();
			if (value < 0)
				value += 256;
			return value;
		}
		public Int16 readDataInt16()
		{
			int value = dataReader.ReadInt16();
			// BinaryReader reads little-endian, so big-endian data is swapped: bytes 01 02 read as
			// 0x0201 and become 0x0102, which is 258. The masks drop the sign bits that >> shifts
			// in from a negative value.
			if (bigEndian)
				value = ((value >> 8) & 0xff) | ((value & 0xff) << 8);
			return (Int16)value;
		}
		public int readDataUInt16()
		{
			int value = dataReader.ReadUInt16();
			if (bigEndian)
				value = ((value >> 8) & 0xff) | ((value & 0xff) << 8);
			return value;
		}
		public Int32 readDataInt32()
		{
			int value = dataReader.ReadInt32();
			// Bytes 00 00 01 00 read as 0x00010000 and are swapped to 256. Masking each shifted
			// part keeps the sign extension of >> out of the result.
			if (bigEndian)
				value = ((value >> 24) & 0xff) | ((value >> 8) & 0xff00) | ((value & 0xff00) << 8) | ((value & 0xff) << 24);
			return value;
		}
		//
		public bool createDataWriter(bool bigEndian)
		{
			this.bigEndian = bigEndian;
			Stream fileStream;
			if (srcStream != null)
				fileStream = srcStream;
			else
			{
				try
				{
					// Create truncates, so no old bytes are left after the new ones.
					fileStream = File.Create(fileName);
				}
				catch
				{
					try
					{
						fileStream = File.Create("../../../../" + fileName);
					}
					catch
					{
						fileStream = null;
					}
				}
			}
			if (fileStream == null)
				return false;
			dataWriter = new BinaryWriter(fileStream);
			if (dataWriter == null)
				return false;
			return true;
		}
		public void writeDataBoolean(bool value)
		{
			dataWriter.Write(value);
		}
		public void writeDataByte(byte value)
		{
			dataWriter.Write(value);
		}
		public void writeDataUByte(int value)
		{
			// Only the low eight bits are kept, so 300 is written as 44.
			dataWriter.Write((byte)value);
		}
		public void writeDataInt16(Int16 value)
		{
			int localValue = value;
			// The value is swapped before BinaryWriter writes it little-endian, so 258 (0x0102)
			// lands in the file as 01 02.
			if (bigEndian)
				localValue = ((localValue >> 8) & 0xff) | ((localValue & 0xff) << 8);
			dataWriter.Write((Int16)localValue);
		}
		public void writeDataUInt16(int value)
		{
			int localValue = value;
			if (bigEndian)
				localValue = ((localValue >> 8) & 0xff) | ((localValue & 0xff) << 8);
			dataWriter.Write((UInt16)localValue);
		}
		public void writeDataInt32(Int32 value)
		{
			int localValue = value;
			if (bigEndian)
				localValue = ((localValue >> 24) & 0xff) | ((localValue >> 8) & 0xff00) | ((localValue & 0xff00) << 8) | ((localValue & 0xff) << 24);
			dataWriter.Write(localValue);
		}
	}
}
