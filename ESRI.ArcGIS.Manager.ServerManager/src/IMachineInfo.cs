/*
 * Holds the name, description and capacity of one server machine.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
   public interface IMachineInfo
    {
        string Name { get; set;}

        string Description { get;  set;}

        int Capacity { get; set; }
    }
}
