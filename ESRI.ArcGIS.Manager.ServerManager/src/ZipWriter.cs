using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The date and time of a zip entry as the native record keeps it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ZipDateTimeInfo
    {
    }

    /// <summary>
    /// One entry of a zip archive, by its name inside the archive.
    /// </summary>
    public class ZipEntry
    {
        public ZipEntry(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// Writes a zip archive: each AddEntry starts an entry, and Write adds bytes to the entry
    /// begun last.
    /// </summary>
    public class ZipWriter
    {
        private readonly ZipArchive _archive;
        private Stream _entryStream;

        /// <summary>
        /// Creates (or replaces) the archive file.
        /// </summary>
        public ZipWriter(string fileName)
        {
            _archive = new ZipArchive(new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create);
        }

        public void AddEntry(ZipEntry entry)
        {
            CloseEntry();
            _entryStream = _archive.CreateEntry(entry.Name).Open();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (_entryStream == null)
                throw new InvalidOperationException("No entry has been added.");
            _entryStream.Write(buffer, offset, count);
        }

        public void Close()
        {
            CloseEntry();
            _archive.Dispose();
        }

        private void CloseEntry()
        {
            if (_entryStream != null)
            {
                _entryStream.Dispose();
                _entryStream = null;
            }
        }
    }
}
