/*
 * Creates, lists, queries, starts, stops, pauses, adds, updates and deletes services. Most calls
 * identify a service by name and type name together.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IServicesManager
    {
        /// <summary>
        /// Builds a service object of the given type from a JSON string rather than reading it from
        /// the server.
        /// </summary>
        IServiceInfo CreateServiceInfoFromJSON(string typeName, string jsonString);

        /// <summary>
        /// Makes an empty service object of the given type for the caller to fill before
        /// AddService.
        /// </summary>
        IServiceInfo CreateNewServiceInstance(string typeName);

        /// <summary>
        /// The overloads narrow the listing step by step: folder only, then type, then extension.
        /// </summary>
        IServiceInfo[] GetServices(string folder, string typeName,string extension);
        IServiceInfo[] GetServices(string folder, string typeName);

        IServiceInfo[] GetServices(string folder);

        IServiceInfo GetService(string serviceName, string typeName);

        bool DoesServiceAlreadyExist(string serviceName, string typeName);

        ServiceStatusEnum GetServiceStatus(string serviceName, string typeName);
        
        void StartService(string serviceName, string typeName);
        
        void StopService(string serviceName, string typeName);
        
        void PauseService(string serviceName, string typeName);
        
        void DeleteService(string serviceName, string typeName);

        void AddService(IServiceInfo service);

        void UpdateService(IServiceInfo service);

        /// <summary>
        /// Pushes changes to a running service, separate from UpdateService.
        /// </summary>
        void UpdateServiceWhileRunning(IServiceInfo service);

        //Returns a preview image of a particular service.
        byte[] GetPreviewImage(string serviceType, string serviceName, int height, int width);
                
       
    }
}
