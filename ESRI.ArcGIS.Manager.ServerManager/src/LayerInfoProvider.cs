using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Reads layer files and mosaic definitions for image services, through objects in an empty
    /// server context.
    /// </summary>
    internal class LayerInfoProvider : ServerManagerBase, ILayerInfoProvider
    {
        private readonly IServerObjectManager2 _svrManager;

        public LayerInfoProvider(IServerObjectAdmin2 svrAdmin, IServerObjectManager2 svrManager)
        {
            _svrAdmin = svrAdmin;
            _svrManager = svrManager;
        }

        /// <summary>
        /// True for a layer file (.lyr) whose layer is a raster layer.
        /// </summary>
        public bool IsRasterLayerFile(string path)
        {
            if (string.Compare(System.IO.Path.GetExtension(path), ".lyr", true) != 0)
                return false;
            IServerContext context = _svrManager.CreateServerContext(null, null);
            try
            {
                ILayerFileReader layerFile = (ILayerFileReader)context.CreateObject("esriCarto.LayerFile");
                layerFile.Open(path);
                return layerFile.Layer is IRasterLayer;
            }
            finally
            {
                context.ReleaseContext();
            }
        }

        /// <summary>
        /// The service properties a mosaic definition sets (AllowedFields, AllowedMosaicMethods,
        /// ...), as parallel arrays of names and values, and the kind of its images.
        /// </summary>
        public void GetMosaicDefinitionProperties(string path, out object names, out object values, out string imageType)
        {
            IServerContext context = _svrManager.CreateServerContext(null, null);
            try
            {
                IMosaicDefinition definition = (IMosaicDefinition)context.CreateObject("esriDataSourcesRaster.MosaicDefinition");
                definition.Open(path);
                definition.ServiceProperties.GetAllProperties(out names, out values);
                imageType = definition.ImageType;
            }
            finally
            {
                context.ReleaseContext();
            }
        }
    }
}
