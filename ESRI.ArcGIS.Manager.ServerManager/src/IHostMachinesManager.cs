namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Lists, adds, changes and removes the server's host (container) machines.
    /// </summary>
    public interface IHostMachinesManager
    {
        IMachineInfo[] GetMachines();

        void AddMachine(string name, int capacity, string description);

        void UpdateMachine(string name, int capacity, string description);

        void DeleteMachine(string name);
    }
}
