/*
 * Holds a host machine's name, description and capacity. The constructor takes description before
 * capacity, the reverse of the capacity-then-description order used by AddMachine and
 * UpdateMachine.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class MachineInfo : IMachineInfo
    {
        public MachineInfo(string name, string description, int capacity)
        {
            Name = name;
            Description = description;
            Capacity = capacity;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public int Capacity { get; set; }
    }
}
