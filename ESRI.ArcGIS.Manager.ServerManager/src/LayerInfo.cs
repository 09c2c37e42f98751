/*
 * Holds one node of a layer tree: the layer's name, id, parent id, whether it is composite, and
 * its children. The constructor sets all of them, and the child array is kept exactly as passed
 * in, possibly null.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class LayerInfo : ILayerInfo
    {
        public LayerInfo(string name, int id, int parentID, bool composite, ILayerInfo[] childLayers)
        {
            Name = name;
            ID = id;
            ParentID = parentID;
            Composite = composite;
            ChildLayers = childLayers;
        }

        public string Name { get; private set; }

        public int ID { get; private set; }

        public int ParentID { get; private set; }

        public bool Composite { get; private set; }

        public ILayerInfo[] ChildLayers { get; private set; }
    }
}
