// Stand-in for the zip archive component (ComponentAce.Compression.ZipForge); hands on to
// System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.ZipForge
{
    [Serializable]
    public class ZipForge
    {
        [NonSerialized]
        private ZipArchive archive;

        public void OpenArchive(Stream stream, bool create)
        {
            archive = new ZipArchive(stream, create ? ZipArchiveMode.Create : ZipArchiveMode.Read, true);
        }

        public void AddFromStream(string fileName, Stream stream)
        {
            // The whole stream is stored, wherever its position stands.
            if (stream.CanSeek)
                stream.Position = 0;
            using (Stream entry = archive.CreateEntry(fileName).Open())
                stream.CopyTo(entry);
        }

        public void CloseArchive()
        {
            archive.Dispose();
            archive = null;
        }
    }
}

namespace ZipForge
{
    internal static class NamespaceMarker
    {
    }
}
