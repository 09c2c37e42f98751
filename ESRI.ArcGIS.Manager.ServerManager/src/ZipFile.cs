/*
 * Declares blittable structs describing a zip archive and its entries, laid out in declaration
 * order for interop with unmanaged code. Each field is a 32-bit unsigned value, apart from the
 * nested date and time struct.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// One entry's header data: versions, flags, method, CRC, sizes, name, extra field and comment
    /// lengths, and file attributes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ZipEntryInfo
    {
        public uint Version;
        public uint VersionNeeded;
        public uint Flag;
        public uint CompressionMethod;
        public uint DosDate;
        public uint Crc;
        public uint CompressedSize;
        public uint UncompressedSize;
        public uint FileNameLength;
        public uint ExtraFieldLength;
        public uint CommentLength;
        public uint DiskStartNumber;
        public uint InternalFileAttributes;
        public uint ExternalFileAttributes;
        /// <summary>
        /// Nested by value, so its fields sit inline at the end of this struct's layout.
        /// </summary>
        public ZipDateTimeInfo DateTime;
    }
    /// <summary>
    /// Fields for writing a new entry: its date and time, DOS date and attributes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ZipFileEntryInfo
    {
        public ZipDateTimeInfo DateTime;
        public uint DosDate;
        public uint InternalFileAttributes;
        public uint ExternalFileAttributes;
    }
    /// <summary>
    /// Archive-wide data: number of entries and comment length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ZipFileInfo
    {
        public uint EntryCount;
        public uint CommentLength;
    }
}
