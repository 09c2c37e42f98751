// Stand-in for the outside library ZipForge: the namespaces that the project imports (a namespace shows in an assembly only through a type).
namespace ComponentAce.Compression.ZipForge
{
    internal static class NamespaceMarker
    {
    }
}
