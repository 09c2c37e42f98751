/*
 * Describes one read-only layer node; layers form a tree through ChildLayers and the ParentID of
 * each child.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface ILayerInfo
    {
        string Name
        {
            get;
        }

        int ID
        {
            get;
        }

        int ParentID
        {
            get;
        }

        /// <summary>
        /// Composite marks a layer that groups other layers in ChildLayers.
        /// </summary>
        bool Composite
        {
            get;
        }

        ILayerInfo[] ChildLayers
        {
            get;
        }
    }

}
