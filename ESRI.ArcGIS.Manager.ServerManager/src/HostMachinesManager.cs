/*
 * Lists, adds, updates and deletes the server's host machines through the admin. Reading copies
 * each machine's name, description and capacity into a MachineInfo. Adding and updating build a
 * fresh machine object from the arguments.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The server's host machines, through the admin.
    /// </summary>
    internal class HostMachinesManager : ServerManagerBase, IHostMachinesManager
    {
        public HostMachinesManager(IServerObjectAdmin2 svrAdmin)
        {
            _svrAdmin = svrAdmin;
        }

        public IMachineInfo[] GetMachines()
        {
            List<IMachineInfo> machines = new List<IMachineInfo>();
            IEnumServerMachine enumMachines = _svrAdmin.GetMachines();
            IServerMachine machine;
            // The enumeration ends when Next returns null.
            while ((machine = enumMachines.Next()) != null)
                machines.Add(new MachineInfo(machine.Name, machine.Description, machine.Capacity));
            return machines.ToArray();
        }

        public void AddMachine(string name, int capacity, string description)
        {
            IServerMachine machine = _svrAdmin.CreateMachine();
            machine.Name = name;
            machine.Capacity = capacity;
            machine.Description = description;
            _svrAdmin.AddMachine(machine);
        }

        public void UpdateMachine(string name, int capacity, string description)
        {
            // A new object is filled from the arguments alone, not from the existing machine. The
            // caller must therefore pass the current capacity and description for any value meant
            // to stay the same.
            IServerMachine machine = _svrAdmin.CreateMachine();
            machine.Name = name;
            machine.Capacity = capacity;
            machine.Description = description;
            _svrAdmin.UpdateMachine(machine);
        }

        public void DeleteMachine(string name)
        {
            _svrAdmin.DeleteMachine(name);
        }
    }
}
