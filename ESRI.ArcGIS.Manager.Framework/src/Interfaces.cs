namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// Checks a GIS server connection for the Manager's start (implemented by the server manager library).
    /// </summary>
    public interface IServerManagerFactoryHelper
    {
        bool HasSOCMachines();

        bool TryServerConnection(string ArcGISServer);
    }

    /// <summary>
    /// Work a module does when a user has logged on to the Manager.
    /// </summary>
    public interface IModuleLogInActions
    {
        bool PerformLogInActions(FIPSCompliantIdentity identity);
    }

    /// <summary>
    /// Settings that load from a web app's configuration and travel to the page as JSON.
    /// </summary>
    public interface IConfigInitializable
    {
        void LoadFromConfig(System.Configuration.Configuration config);

        string ToJSON();
    }
}
