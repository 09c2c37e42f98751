namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// How cache tiles are stored: the storage format (as the server numbers it) and, for compact
    /// storage, the packet size.
    /// </summary>
    public interface ICacheStorageInfo
    {
        int StorageFormat { get; set; }

        int PacketSize { get; set; }
    }
}
