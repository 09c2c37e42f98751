// Stand-in for the ZipForge archive component; hands on to System.IO.Compression.
using System;

namespace ComponentAce.Compression.ZipForge
{
    [Serializable]
    public class ZipForge
    {
    }
}
namespace ZipForge
{
    internal static class NamespaceMarker
    {
    }
}
