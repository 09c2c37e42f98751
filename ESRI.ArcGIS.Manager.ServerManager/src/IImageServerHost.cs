namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A host registered with the server for image services: its name and port.
    /// </summary>
    public interface IImageServerHost
    {
        string Host { get; set; }

        int Port { get; set; }
    }

    /// <summary>
    /// The JPIP streaming host.
    /// </summary>
    public interface IJPIPServerHost : IImageServerHost
    {
    }
}
