using System.Collections.Generic;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.Nas.REST;
using ESRI.ArcGIS.ADF.Nas.REST.MapServer;
using ESRI.ArcGIS.ADF.Nas.REST.CachedMapServer;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.Web.DataSources.ArcGISServer;
using ESRI.ArcGIS.ADF.Web.DataSources.Graphics;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.Display.Symbol;
using ESRI.ArcGIS.ADF.Web.Display.Drawing;
using ESRI.ArcGIS.ADF.Web.Display.Renderer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.Common.Utility;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.GlobeCore;

#if !ARCGIS_9_3
using ESRI.ArcGIS.ADF.CachedMapServer;
using ESRI.ArcGIS.ADF.MapServer.Serialization.Json;
#else
#endif

namespace ESRI.ArcGIS.REST.GlobeServer
{
  internal class LayerNode
  {   
    private LayerNode parent;
    private GlobeLayerInfo globeLayerInfo;
    private List<LayerNode> children = new List<LayerNode>();

    public LayerNode(GlobeLayerInfo gli, LayerNode parent)
    {
      this.globeLayerInfo = gli;
      this.parent = parent;
    }

    public int LayerID
    {
      get { return globeLayerInfo.LayerID; }
    }
    public string Name
    {
      get { return globeLayerInfo.Name; }
    }

    public GlobeLayerInfo GlobeLayerInfo
    {
      get { return globeLayerInfo; }
    }

    public LayerNode Parent
    {
      get { return parent; }
    }

    public List<LayerNode> Children
    {
      get { return children; }
    }
  }
}
