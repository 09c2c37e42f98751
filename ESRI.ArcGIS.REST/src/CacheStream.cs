/*
 * Wraps an output stream so that every byte written also lands in an in-memory copy, which can
 * then be read back, measured and sought. Writes go to the wrapped stream first and then to the
 * memory buffer. Reads, length, position and seeking all act only on the buffer.
 */
using System.IO;

namespace ESRI.ArcGIS.REST
{
  public class CacheStream : Stream
  {
    Stream stream;
    MemoryStream memoryStream = new MemoryStream();

    public CacheStream(Stream stream)
    {
      this.stream = stream; 
    }
    public override bool CanRead
    {
      get { return true; }
    }
    public override bool CanWrite
    {
      get { return true; }
    }
    public override bool CanSeek
    {
      get { return true; }
    }
    public override long Length
    {
      get { return memoryStream.Length; }
    }
    public override long Position
    {
      get { return memoryStream.Position; }
      set { memoryStream.Position = value; }
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
      return memoryStream.Read(buffer, offset, count);
    }
    public override long Seek(long offset, SeekOrigin direction)
    {
      return memoryStream.Seek(offset, direction);
    }
    public override void SetLength(long length)
    {
      memoryStream.SetLength(length);
    }
    /// <summary>
    /// Closing and flushing act only on the wrapped stream, so the memory buffer stays readable
    /// after Close.
    /// </summary>
    public override void Close()
    {
      stream.Close();
    }
    public override void Flush()
    {
      stream.Flush();
    }
    public override void Write(byte[] buffer, int offset, int count)
    {
      stream.Write(buffer, offset, count);
      memoryStream.Write(buffer, offset, count);
    }
  }
}
