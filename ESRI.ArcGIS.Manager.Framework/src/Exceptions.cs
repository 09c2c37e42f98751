using System;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// No GIS server (server object manager) connection is there to work with.
    /// </summary>
    [Serializable]
    public class NoSOMConnectionException : Exception
    {
        public NoSOMConnectionException()
            : base("There is no connection to the GIS server.")
        {
        }

        public NoSOMConnectionException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The GIS server is of another version than the Manager.
    /// </summary>
    [Serializable]
    public class SOMVersionMismatchException : Exception
    {
    }
}
