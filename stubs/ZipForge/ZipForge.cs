// Stand-in for the ZipForge archive component; hands on to System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ComponentAce.Compression.ZipForge
{
    // Writes a zip archive into a stream: each entry is deflated (DeflateStream) and written with
    // its local header as it is added; the central directory follows on close.
    [Serializable]
    public class ZipForge
    {
        [NonSerialized]
        private Stream archiveStream;
        [NonSerialized]
        private long archiveStart;
        [NonSerialized]
        private MemoryStream centralDirectory;
        [NonSerialized]
        private int entryCount;

        private static readonly uint[] crcTable = CreateCrcTable();

        public void OpenArchive(Stream stream, bool create)
        {
            if (!create)
            {
                throw new NotSupportedException();
            }
            archiveStream = stream;
            archiveStart = stream.Position;
            centralDirectory = new MemoryStream();
            entryCount = 0;
        }

        public void AddFromStream(string fileName, Stream stream)
        {
            // The whole stream is stored, wherever its position stands.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            byte[] content = data.ToArray();

            // An empty entry is stored (method 0), any other is deflated (method 8).
            ushort method = (ushort)(content.Length == 0 ? 0 : 8);
            byte[] compressed = content;
            if (method == 8)
            {
                MemoryStream packed = new MemoryStream();
                using (DeflateStream deflate = new DeflateStream(packed, CompressionMode.Compress, true))
                {
                    deflate.Write(content, 0, content.Length);
                }
                compressed = packed.ToArray();
            }

            byte[] name = Encoding.UTF8.GetBytes(fileName);
            uint crc = Crc32(content);
            DateTime now = DateTime.Now;
            ushort time = (ushort)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2));
            ushort date = (ushort)(((now.Year - 1980) << 9) | (now.Month << 5) | now.Day);
            uint offset = (uint)(archiveStream.Position - archiveStart);

            BinaryWriter local = new BinaryWriter(archiveStream);
            local.Write(0x04034b50u);
            WriteEntryFields(local, method, crc, time, date, compressed.Length, content.Length, name.Length);
            local.Write(name);
            local.Write(compressed);
            local.Flush();

            BinaryWriter central = new BinaryWriter(centralDirectory);
            central.Write(0x02014b50u);
            central.Write((ushort)20);
            WriteEntryFields(central, method, crc, time, date, compressed.Length, content.Length, name.Length);
            central.Write((ushort)0);
            central.Write((ushort)0);
            central.Write((ushort)0);
            central.Write(0u);
            central.Write(offset);
            central.Write(name);
            central.Flush();
            entryCount++;
        }

        public void CloseArchive()
        {
            uint directoryOffset = (uint)(archiveStream.Position - archiveStart);
            centralDirectory.WriteTo(archiveStream);

            BinaryWriter end = new BinaryWriter(archiveStream);
            end.Write(0x06054b50u);
            end.Write((ushort)0);
            end.Write((ushort)0);
            end.Write((ushort)entryCount);
            end.Write((ushort)entryCount);
            end.Write((uint)centralDirectory.Length);
            end.Write(directoryOffset);
            end.Write((ushort)0);
            end.Flush();

            archiveStream = null;
            centralDirectory = null;
        }

        // version needed, flags (UTF-8 names), method, time, date, crc, sizes, name length, extra length
        private static void WriteEntryFields(BinaryWriter writer, ushort method, uint crc, ushort time, ushort date, int compressedSize, int size, int nameLength)
        {
            writer.Write((ushort)20);
            writer.Write((ushort)0x0800);
            writer.Write(method);
            writer.Write(time);
            writer.Write(date);
            writer.Write(crc);
            writer.Write((uint)compressedSize);
            writer.Write((uint)size);
            writer.Write((ushort)nameLength);
            writer.Write((ushort)0);
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes)
            {
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }

        private static uint[] CreateCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }
    }
}
namespace ZipForge
{
    internal static class NamespaceMarker
    {
    }
}
