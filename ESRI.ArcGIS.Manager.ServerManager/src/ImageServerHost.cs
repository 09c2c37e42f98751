/*
 * A serializable host name and port that ImageServerManager fills in.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class ImageServerHost : IImageServerHost
    {
        public string Host { get; set; }

        public int Port { get; set; }
    }
}
