/*
 * Reads and writes tile-cache settings for map services on a GIS server and returns them as
 * TilingSchemeInfo objects. For live values, each method creates a server context from the object
 * manager and reads the service configuration from the admin. It then resolves the map name and
 * queries tiled-server interfaces for origin, scale levels, image format, storage format and
 * per-layer cache flags. A cache configuration XML file can be written from such an object and
 * read back into one. Suggested scale levels are snapped to a fixed ladder of round scales. The
 * public server methods release the COM references they obtain in finally blocks.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using ESRI.ArcGIS.CartoX;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Manager.HelperClasses;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.ServerManager
{
	#region IMapServicesCacheManager Class
	/// <summary>
	/// Provides helper methods for accessing the cache information
	/// for the GIS server type map services.
	/// </summary>
	/// <remarks>
	/// Note that this class is NOT generated from the associated component.
	/// </remarks>
	internal class MapServicesCacheManager : ServerManagerBase, IMapServicesCacheManager
	{
		#region Private Declarations

		/// <summary>
		/// These two scheme-type names are the only ones for which HasValidProjection runs its
		/// projection test; it returns true for every other scheme type without checking.
		/// </summary>
		private const string schemeType_agsonline = "ArcGISOnline";
		private const string schemeType_agol_ve_gm = "AGOL_VE_GM";
		/// <summary>
		/// Length of predefined_scales; GetSuggestedCacheLevels stops its search at this index, so
		/// the two must stay in step.
		/// </summary>
		private const int num_predefined_scales = 26;
		/// <summary>
		/// A projection name passes HasValidProjection when it is a substring of one of these
		/// entries, so "Mercator" matches both of the first two.
		/// </summary>
		private string[] allowedProjections = { "Mercator", "Mercator_Auxiliary_Sphere", "" };
		/// <summary>
		/// Used to create server contexts; service configurations are read through the inherited
		/// _svrAdmin instead.
		/// </summary>
		private IServerObjectManager2 _svrManager;

		/// <summary>
		/// Scale denominators in ascending order, smallest first. GetSuggestedCacheLevels depends
		/// on this order when it searches for the first larger value and then walks down.
		/// </summary>
		long[] predefined_scales = { 
									   25,
									   50,
									   100,
									   250,
									   500,
									   750,
									   1000,
									   2000,
									   4000,
									   8000,
									   16000,
									   32000,
									   64000,
									   125000,
									   250000,
									   500000,
									   1000000,
									   2000000,
									   4000000,
									   8000000,
									   16000000,
									   32000000,
									   64000000,
									   125000000,
									   250000000,
									   500000000 };
		#endregion

		#region Constructor

		/// <summary>
		/// Every server-facing method needs both objects: the context comes from the manager and
		/// the configuration from the admin.
		/// </summary>
		public MapServicesCacheManager(IServerObjectAdmin2 svrAdmin, IServerObjectManager2 svrManager)
		{
			// _svrAdmin is declared in ServerManagerBase, not here.
			_svrAdmin = svrAdmin;
			_svrManager = svrManager;
		}
			
		#endregion

		#region IMapServicesCacheManager Members
		
		/// <summary>
		/// Resolves the IgnoreCache setting from the configuration and hands the real work to
		/// GetTilingScheme. Any exception leaves hasServiceBeenCached false and returns a default
		/// scheme rather than null.
		/// </summary>
		public ITilingSchemeInfo GetTilingSchemeInfoForMapService(string serviceName, out bool hasServiceBeenCached, out bool isIgnoringCache, bool retrieveLayers)
		{
			IServerContext m_context = null;
			IServerObject m_object = null;
			IServerObjectConfiguration2 m_configuration = null;
			IPropertySet m_props = null;
			IMapServer m_mapServer = null;

			// The outs are assigned before the try, so they already hold false if creating the
			// context throws.
			hasServiceBeenCached = false;
			isIgnoringCache = false;
			TilingSchemeInfo ts = new TilingSchemeInfo();

			try
			{
				//Get the server object and server context.
				m_context = _svrManager.CreateServerContext(serviceName, "MapServer");

				//Get the local server object and properties.
				m_configuration = (IServerObjectConfiguration2)_svrAdmin.GetConfiguration(serviceName, "MapServer");
				m_object = m_context.ServerObject;
				m_props = m_configuration.Properties;

				//Check to see if the service contains the new ArcGIS 9.3 caching properties.
				bool m_bIsCached, m_bCacheOnDemand, m_bIgnoreCache, m_bClientCachingAllowed, m_bUseLocalCacheDir;
				// Of these values only m_bIgnoreCache is passed on. When the property is absent it
				// stays false.
				bool bHasProps = ServiceHasNewCacheProperties(m_props, out m_bIsCached, out m_bCacheOnDemand,
					out m_bClientCachingAllowed, out m_bIgnoreCache, out m_bUseLocalCacheDir);

				bool bHasSingleFusedCache;
				bool retVal = false;
				
				// GetTilingScheme catches its own errors, so this call returns even for an untiled
				// service, and retVal then reports false.
				ts = GetTilingScheme(m_context,
                    m_configuration,
					m_object,
					out retVal, out bHasSingleFusedCache,
					retrieveLayers, m_bIgnoreCache);

				ts.HasSingleFusedMapCache = bHasSingleFusedCache;
				hasServiceBeenCached = retVal;
				isIgnoringCache = m_bIgnoreCache;
			}
			catch
			{
				// ts still refers to the empty scheme created above, so callers get default
				// values.
				hasServiceBeenCached = false;
			}
			finally
			{
                ReleaseComObject(m_props);
                ReleaseComObject(m_mapServer);
                ReleaseComObject(m_object);
                ReleaseComObject(m_configuration);                
                ReleaseComObject(m_context);
			}

			return ts;
		}

		/// <summary>
		/// retVal starts true and is cleared when the cache directory is missing, when the map
		/// isn't fixed-scale (unless ignoreCache is set), or when any step throws.
		/// SupportsMultiLayerCache starts true and is cleared only when the map object can't be
		/// reached.
		/// </summary>
		private TilingSchemeInfo GetTilingScheme(IServerContext m_context, IServerObjectConfiguration pServerObjectConfiguration,
			IServerObject pServerObject,
			out bool bRetVal, out bool bHasFusedCache, bool retrieveLayers, bool ignoreCache)
		{
			TilingSchemeInfo ts = new TilingSchemeInfo();
			IMapServer m_mapServer = null;
			ESRI.ArcGIS.Carto.ITileCacheInfo m_tileCacheInfo = null;
			ESRI.ArcGIS.Carto.ICacheStorageInfo m_cacheStorageInfo = null;
			ITiledMapServer m_tiledMapServer = null;
			IMap m_pMap = null;
			string pMapName = string.Empty;
			ILODInfos pLODInfos = null;
			IMapServerInit2 mapServerInit2 = null;
			IMapServerObjects mapServerObjects = null;
			IMapCookerX m_mapCooker = null;
			IMapCooker mapCooker = null;
			ITiledMapServer2 m_tiledMapServer2 = null;
			ILODInfo pLODInfo = null;

			bHasFusedCache = false;

			bRetVal = true;

			ts.SupportsMultiLayerCache = true;

			try
			{
				// These casts yield null rather than throwing when the server object lacks an
				// interface, so each use below depends on its own null check.
				m_mapServer = pServerObject as IMapServer;

				m_tiledMapServer = m_mapServer as ITiledMapServer;

				IPropertySet pProps = pServerObjectConfiguration.Properties;

				pMapName = GetMapName(m_mapServer, pProps);

				string m_sCacheDir;

				string m_sMapCacheDirectory = string.Empty;

				mapServerInit2 = m_mapServer as IMapServerInit2;
				if (mapServerInit2 != null)
				{
					m_sCacheDir = mapServerInit2.SOMCacheDirectory;
					// Example: an empty SOM cache directory makes the result false whatever
					// ignoreCache says. A set directory on a non-fixed-scale map is false only
					// when the cache isn't being ignored.
					if (string.IsNullOrEmpty(m_sCacheDir) || (!ignoreCache && !m_tiledMapServer.IsFixedScaleMap(pMapName)))
						bRetVal = false;
				}

				mapServerObjects = m_mapServer as IMapServerObjects;

				if (m_tiledMapServer != null)
				{
					double upperLeftX, upperLeftY, lowerRightX, lowerRightY;
					IPoint pTileOrigin;
					
					// Without IMapServerObjects the map itself can't be reached. Multi-layer
					// caching is then reported as unsupported, the origin is taken from a map
					// cooker's spatial reference, and m_pMap stays null, so layer names later come
					// from IMapServerInfo.
					if (mapServerObjects == null)
					{
						ts.SupportsMultiLayerCache = false;

						//  Get the Map Cooker from the server context
                        m_mapCooker = m_context.CreateObject("esriCartoX.MapCookerX") as IMapCookerX;

						//  Initialize the Map Cooker with the Map Name and the Map Cache Directory
						m_mapCooker.ConnectX(m_sMapCacheDirectory, pMapName, m_mapServer);

						mapCooker = m_mapCooker as IMapCooker;

						if (mapCooker != null)
						{
							// GetDomain returns XMin, XMax, YMin, YMax in that order, so XMin with
							// YMax gives the upper-left corner.
							mapCooker.TileCacheInfo.SpatialReference.GetDomain(
								out upperLeftX, out lowerRightX,
								out lowerRightY, out upperLeftY);
							// double.Equals treats NaN as equal to NaN, unlike ==, so an undefined
							// domain leaves the origin unset.
							if (!upperLeftX.Equals(double.NaN) && !lowerRightY.Equals(double.NaN))
							{
								ts.TileCacheInfo.TileOriginX = upperLeftX;
								ts.TileCacheInfo.TileOriginY = upperLeftY;
							}
						}
					}
					else
					{
						pMapName = GetMapName(m_mapServer, pProps);
						m_pMap = mapServerObjects.get_Map(pMapName);

						//Set the default tile origin to be upper left of the map extent
                        pTileOrigin = GetDefaultTileOrigin(m_context, m_pMap); 
						ts.TileCacheInfo.TileOriginX = pTileOrigin.X;
						ts.TileCacheInfo.TileOriginY = pTileOrigin.Y;
					}

					ts.IsFixedScaleMap = m_tiledMapServer.IsFixedScaleMap(pMapName);

					bHasFusedCache = m_tiledMapServer.HasSingleFusedMapCache(pMapName);

					m_tileCacheInfo = m_tiledMapServer.GetTileCacheInfo(pMapName);

					// Layers are gathered with m_pMap when it was obtained; otherwise the
					// server-info path of GetLayersForTilingScheme is used.
					ts.CacheLayerInfo = GetLayersForTilingScheme(m_mapServer, m_tiledMapServer, m_pMap, pMapName, m_tileCacheInfo, bHasFusedCache);
					
					// ConvertTileCacheInfo builds a new object, so the origin set above is
					// replaced by the cache info's own origin whenever cache info exists.
					if (m_tileCacheInfo != null)
						ts.TileCacheInfo = ConvertTileCacheInfo(m_tileCacheInfo);

					m_tiledMapServer2 = m_mapServer as ITiledMapServer2;
					
					if (m_tiledMapServer2 != null)
					{
						ESRI.ArcGIS.Carto.ITileImageInfo m_tileImageInfo = m_tiledMapServer2.GetTileImageInfo(pMapName);
						ts.TileImageInfo = ConvertTileImageInfo(m_tileImageInfo);

						// Scale levels are read only when the server supports ITiledMapServer2.
						pLODInfos = m_tileCacheInfo.LODInfos;
					}
					
					if (pLODInfos != null)
					{
						if (pLODInfos.Count > 0)
						{
							pLODInfo = null;
							int lodCount = pLODInfos.Count;
							// Scales are appended in LOD order. Each earlier element is released
							// before the next is fetched, and the last one is released in finally.
							for (int i = 0; i < lodCount; i++)
							{
                                ReleaseComObject(pLODInfo);
								double m_dblScale = 0;
								pLODInfo = pLODInfos.get_Element(i);
								m_dblScale = pLODInfo.Scale;
								ts.ScaleLevels.Add(m_dblScale);
							}
						}
					}
					
					//  Get all the cache storage information
					ITiledMapServer3 tiledMapServer3 = m_mapServer as ITiledMapServer3;
					if (m_tiledMapServer2 != null)
					{
						m_cacheStorageInfo = tiledMapServer3.GetCacheStorageInfo(pMapName);	
						if (m_cacheStorageInfo != null)
						{
							ts.CacheStorageInfo = ConvertCacheStorageInfo(m_cacheStorageInfo);
						}
					}
				}			
			}
			catch
			{
				// On failure the layer list is rebuilt if the caller asked for layers, using
				// whatever objects were obtained before the error.
				if (retrieveLayers)
				{
					ts.CacheLayerInfo = GetLayersForTilingScheme(m_mapServer, m_tiledMapServer, m_pMap, pMapName, m_tileCacheInfo, bHasFusedCache);
				}

				bRetVal = false;
			}
			finally
			{				
				ReleaseComObject(m_mapServer);
				ReleaseComObject(m_tileCacheInfo);
				ReleaseComObject(m_cacheStorageInfo);
				ReleaseComObject(m_tiledMapServer);
				ReleaseComObject(m_pMap);
				ReleaseComObject(pLODInfos);
				ReleaseComObject(mapServerInit2);
				ReleaseComObject(mapServerObjects);
				ReleaseComObject(m_mapCooker);
				ReleaseComObject(mapCooker);
				ReleaseComObject(m_tiledMapServer2);
				ReleaseComObject(pLODInfo);
			}

			return ts;
		}

		/// <summary>
		/// A layer is marked cached when the service has no tile cache info, when the cache is
		/// fused, or, for a non-fused cache, when the server reports a cache for that layer ID.
		/// </summary>
		private List<CachedLayerInfo> GetLayersForTilingScheme(IMapServer ipMapServer, ITiledMapServer ipTiledMS, IMap ipMap, string mapName, ESRI.ArcGIS.Carto.ITileCacheInfo ipTileCacheInfo, bool bIsFused)
		{
			List<CachedLayerInfo> layerList = new List<CachedLayerInfo>();

			ILayer ipLayer = null;
			try
			{
				// With a map, top-level layers are walked and their IDs are resolved through
				// IMapServerObjects2. Without one, layer names and IDs come from the map server
				// info.
				if (ipMap != null)
				{
					int m_lCount = ipMap.LayerCount;
					for (int i = 0; i < m_lCount; i++)
					{
						// Releases the previous iteration's layer before fetching the next; the
						// final one is released in the outer finally.
						ReleaseComObject(ipLayer);
					
						ipLayer = ipMap.get_Layer(i);
						if (ipLayer != null)
						{
							string m_sLayerName = ipLayer.Name;

							bool m_LayerIsCached = false;
							if (ipTileCacheInfo != null)
							{
								IMapServerObjects2 ipMapServerObjects2 = ipMapServer as IMapServerObjects2;
								int layerID = 0;
								layerID = ipMapServerObjects2.get_LayerID(mapName, ipLayer);

								bool bHasLayerCache = false;
								if (ipTiledMS != null)
								{
									bHasLayerCache = ipTiledMS.HasLayerCache(mapName, layerID);
								}

								// Example: with a non-fused cache and HasLayerCache false, the
								// layer is listed as not cached.
								if (!bIsFused)
								{
									if (bHasLayerCache)
										m_LayerIsCached = true;
								}
								else
								{
									//this layer *is* cached because the service itself is cached
									m_LayerIsCached = true;
								}
							}
							else
							{
								//this layer *is* cached because there's no cache on the service
								m_LayerIsCached = true;
							}
							layerList.Add(new CachedLayerInfo(m_sLayerName, m_LayerIsCached));
						}
					}
				}
				else //no map object, so read the layer info from the IMapServerInfo
				{
					IMapServerInfo ipMapServerInfo = null;
					IMapLayerInfos ipMapLayerInfos = null;
					IMapLayerInfo ipMapLayerInfo = null;

					try
					{
						ipMapServerInfo = ipMapServer.GetServerInfo(mapName);
						ipMapLayerInfos = ipMapServerInfo.MapLayerInfos;

						const int first = 0;
						for (int i = first; i < ipMapLayerInfos.Count; i++)
						{
							ReleaseComObject(ipMapLayerInfo);

							ipMapLayerInfo = ipMapLayerInfos.get_Element(i);

							bool m_LayerIsCached = false;
							if (ipTileCacheInfo != null)
							{
								bool bHasLayerCache = false;
								if (ipTiledMS != null)
								{
									bHasLayerCache = ipTiledMS.HasLayerCache(mapName, ipMapLayerInfo.ID);
								}

								if (!bIsFused)
								{
									if (bHasLayerCache)
										m_LayerIsCached = true;
								}
								else
								{
									//this layer *is* cached because the service itself is cached
									m_LayerIsCached = true;
								}
							}
							else
							{
								//this layer *is* cached because there's no cache on the service
								m_LayerIsCached = true;
							}

							layerList.Add(new CachedLayerInfo(ipMapLayerInfo.Name, m_LayerIsCached));
						}
					}
					finally
					{
						ReleaseComObject(ipMapServerInfo);
						ReleaseComObject(ipMapLayerInfos);
						ReleaseComObject(ipMapLayerInfo);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are only written to the console, so the returned list holds the layers
				// added before the failure.
				System.Console.Write(ex.Message);
			}
			finally
			{
                ReleaseComObject(ipLayer);
			}

			return layerList;
		}

		/// <summary>
		/// Returns null only when the file is missing; a load error from XmlDocument.Load
		/// propagates. Each element that is absent keeps the default set just before it is read.
		/// </summary>
		public ITilingSchemeInfo GetTilingSchemeInfoFromXmlFile(string filePath)
		{
			if (!File.Exists(filePath))
				return null;

			TilingSchemeInfo ti = new TilingSchemeInfo();

			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched.
			doc.XmlResolver = null;
			doc.Load(filePath);

			// Both a CacheInfo-wrapped TileCacheInfo and a bare TileCacheInfo root element are
			// accepted.
			XmlNode cachenode = doc.SelectSingleNode(@"/CacheInfo/TileCacheInfo");
			if (cachenode == null)
			{
				cachenode = doc.SelectSingleNode(@"/TileCacheInfo");
			}
			
			if (cachenode != null)
			{
				XmlNodeList lodInfos = cachenode.SelectNodes("LODInfos/LODInfo/Scale");

				foreach(XmlNode node in lodInfos)
				{
					string scale = node.InnerText;

					if (!string.IsNullOrEmpty(scale))
					{
						double scaleValue=0;
						// TryParse sets the out value to 0 on failure, so an unparsable scale adds
						// a 0 level instead of being skipped. Parsing uses the current culture.
						Double.TryParse(scale, out scaleValue);
						ti.ScaleLevels.Add( scaleValue);
					}
				}

				ti.TileCacheInfo.TileOriginX= 0;
				XmlNode tilenode = cachenode.SelectSingleNode("TileOrigin/X");
				if (tilenode!=null)
				{
					string tileX = tilenode.InnerText;

					if (!string.IsNullOrEmpty(tileX))
					{
						double tilexValue = 0;
						Double.TryParse(tileX, out tilexValue);
						ti.TileCacheInfo.TileOriginX = tilexValue;
					}
				}

                ti.TileCacheInfo.TileOriginY = 0;
                tilenode = cachenode.SelectSingleNode("TileOrigin/Y");
				if (tilenode!=null)
				{
					string tileY = tilenode.InnerText;

					if (!string.IsNullOrEmpty(tileY))
					{
						double tileyValue = 0;
						Double.TryParse(tileY, out tileyValue);
						ti.TileCacheInfo.TileOriginY = tileyValue;
					}
				}

				// Dpi defaults to 96 only when the element is absent or empty. A non-numeric value
				// such as "abc" makes TryParse write 0, so Dpi becomes 0.
				ti.TileCacheInfo.Dpi = 96;
				tilenode = cachenode.SelectSingleNode("DPI");
				if (tilenode!=null)
				{
					string dpi = tilenode.InnerText;

					if (!string.IsNullOrEmpty(dpi))
					{
						int dpiValue = 96;
						int.TryParse(dpi, out dpiValue);
						ti.TileCacheInfo.Dpi = dpiValue;
					}
				}

				tilenode = cachenode.SelectSingleNode("TileRows");
				if (tilenode!=null)
				{
					string tileRows = tilenode.InnerText;
					
					if (!string.IsNullOrEmpty(tileRows))
					{
						int rows = 0;
						// Rows and columns are assigned only on a successful parse, so bad text
						// keeps the existing value.
						if (int.TryParse(tileRows, out rows))
							ti.TileCacheInfo.TileRows = rows;
					}
				}

				tilenode = cachenode.SelectSingleNode("TileCols");
				if (tilenode!=null)
				{
					string tileCols= tilenode.InnerText;
					if (!string.IsNullOrEmpty(tileCols))
					{
						int cols = 0;
						if (int.TryParse(tileCols, out cols))
							ti.TileCacheInfo.TileCols = cols;						
					}					
				}

				ti.TileImageInfo.ImageFormat = "PNG8";

				//read the tile image info for the service
				XmlNode tiinode = doc.SelectSingleNode(@"/CacheInfo/TileImageInfo/CacheTileFormat");
				if (tiinode!=null)
				{
					string format = tiinode.InnerText;

					if (!string.IsNullOrEmpty(format))
					{
						if (String.Compare(format, "PNG8", true) != 0 ||
							String.Compare(format, "PNG24", true) != 0 ||
							String.Compare(format, "PNG32", true) != 0 ||
							String.Compare(format, "JPEG", true) != 0 ||
							String.Compare(format, "MIXED", true) != 0)
						{
							ti.TileImageInfo.ImageFormat = format;
						}
					}
				}

				ti.TileImageInfo.CompressionQuality = 0;
				tiinode = doc.SelectSingleNode(@"/CacheInfo/TileImageInfo/CompressionQuality");
				if (tiinode!=null)
				{
					string quality = tiinode.InnerText;

					if (!string.IsNullOrEmpty(quality))
					{
						int tiiquality = 0;
						int.TryParse(quality, out tiiquality);
						ti.TileImageInfo.CompressionQuality = tiiquality;
					}
				}

				ti.TileImageInfo.IsAntiAliased = false;
				tiinode = doc.SelectSingleNode(@"/CacheInfo/TileImageInfo/Antialiasing");
				if (tiinode != null)
				{
					string antialias = tiinode.InnerText;

					if (!string.IsNullOrEmpty(antialias))
					{
						// Only "true" in any letter case turns anti-aliasing on; any other text
						// leaves it false.
						if (antialias.ToLower() == "true")
						{
							ti.TileImageInfo.IsAntiAliased = true;
						}
					}
				}
				
				//read the cache storage info
				tilenode = cachenode.SelectSingleNode("CacheStorageInfo/StorageFormat");
				if (tilenode != null)
				{
					string storageFormat = tilenode.InnerText;

					if (!string.IsNullOrEmpty(storageFormat))
					{
						// Enum.IsDefined is case-sensitive, so the name must match exactly even
						// though Parse below ignores case. An unknown name leaves the default
						// storage format.
						if (Enum.IsDefined(typeof(esriMapCacheStorageFormat), storageFormat))
						{
							
							ti.CacheStorageInfo.StorageFormat = (int)Enum.Parse(typeof(esriMapCacheStorageFormat), storageFormat, true);
						}
					}
				}

				tilenode = cachenode.SelectSingleNode("CacheStorageInfo/PacketSize");
				if (tilenode != null)
				{
					string packetSize = tilenode.InnerText;

					if (!string.IsNullOrEmpty(packetSize))
					{
						int packetSizeValue;
						// Packet size is set only when the text parses as an int.
						if (int.TryParse(packetSize, out packetSizeValue))
						{
							ti.CacheStorageInfo.PacketSize = packetSizeValue;
						}
					}
				}
			}

			return ti;
		}

		/// <summary>
		/// The scheme-name test is case-sensitive. For the two online schemes the result is true
		/// only when the service's spatial reference is projected with an allowed projection name;
		/// geographic systems and exceptions give false.
		/// </summary>
		public bool HasValidProjection(string serviceName, string schemeType)
        {
            // This logic only needs to run for the ArcGISOnline/BingMaps tiling schemes.
            // Return True for all other tiling schemes.
            if (string.Compare(schemeType, schemeType_agsonline, false) != 0 && string.Compare(schemeType, schemeType_agol_ve_gm, false) != 0)
                return true;
            
            IServerContext m_context = null;
			IServerObjectConfiguration2 m_configuration = null;
			IPropertySet m_props = null;
			IMapServer m_mapServer = null;
			IMapServerObjects m_mapServerObjects = null;
			IMap m_spatialRefHelper = null;

			bool bRetVal = false;
			ISpatialReference pSpatialReference = null;

            try
            {

                m_context = _svrManager.CreateServerContext(serviceName, "MapServer");
                m_configuration = (IServerObjectConfiguration2)_svrAdmin.GetConfiguration(serviceName, "MapServer");
                
                m_props = m_configuration.Properties;
                m_mapServer = m_context.ServerObject as IMapServer;
                m_mapServerObjects = m_context.ServerObject as IMapServerObjects;

                string mapName = GetMapName(m_mapServer, m_props);
                
                // Without map access, the spatial reference comes from the server info's default
                // map description.
                if (m_mapServerObjects == null)
                {
                    IMapServerInfo pMapServerInfo = null;
                    try
                    {
                        pMapServerInfo = m_mapServer.GetServerInfo(mapName);
                        pSpatialReference = pMapServerInfo.DefaultMapDescription.SpatialReference;
                    }
                    finally
                    {
                        ReleaseComObject(pMapServerInfo);
                    }
                }
                else //this is needed until image services support IMapServerInfo
                {
                    m_spatialRefHelper = m_mapServerObjects.get_Map(mapName); //ensures projection check backwards compat for raster map (image) services
                    pSpatialReference = m_spatialRefHelper.SpatialReference;
                }
            
                if (String.Compare(schemeType, schemeType_agol_ve_gm, true) == 0 || String.Compare(schemeType, schemeType_agsonline, true) == 0)
                {
                    string sName = pSpatialReference.Name;

                    // The cast fails for geographic or unknown coordinate systems, which leaves
                    // the result false.
                    IProjectedCoordinateSystem pProjCoordSys = pSpatialReference as IProjectedCoordinateSystem;

                    if (pProjCoordSys != null)
                    {
                        IProjection pProj = pProjCoordSys.Projection;
                        if (pProj != null)
                        {
                            string projectionName = pProj.Name;
                            if (Array.Exists<string>(allowedProjections, proj => proj.Contains(projectionName)))
                            {
                                bRetVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The message is only written to the console; callers see just false.
                System.Console.Write(exc.Message);
                bRetVal = false;
            }
            finally
            {
                ReleaseComObject(m_spatialRefHelper);
                ReleaseComObject(pSpatialReference);
                ReleaseComObject(m_props);
                ReleaseComObject(m_configuration);
                ReleaseComObject(m_mapServerObjects);
                ReleaseComObject(m_mapServer);
                ReleaseComObject(m_context);
            }

			return bRetVal;
		}

		/// <summary>
		/// Writes the tiling scheme as the cache configuration (conf.xml, in the form
		/// GetTilingSchemeInfoFromXmlFile reads) of the service's cache folder in the cache
		/// directory, the service's name with '/' as '_'. The status is that folder, or the error.
		/// </summary>
		public bool WriteCacheStateProperties(string serviceName, string cacheDirectory, ITilingSchemeInfo info, out string status)
		{
			try
			{
				// Example: cache directory C:\cache and service Folder/Roads give
				// C:\cache\Folder_Roads\Layers\conf.xml.
				string folder = Path.Combine(Path.Combine(cacheDirectory, serviceName.Replace('/', '_')), "Layers");
				Directory.CreateDirectory(folder);
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				using (XmlWriter writer = XmlWriter.Create(Path.Combine(folder, "conf.xml"), settings))
				{
					// Numbers are written in invariant culture so the decimal separator doesn't
					// depend on the machine's locale.
					System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
					writer.WriteStartElement("CacheInfo");
					writer.WriteStartElement("TileCacheInfo");
					writer.WriteStartElement("TileOrigin");
					writer.WriteElementString("X", info.TileCacheInfo.TileOriginX.ToString(invariant));
					writer.WriteElementString("Y", info.TileCacheInfo.TileOriginY.ToString(invariant));
					writer.WriteEndElement();
					writer.WriteElementString("TileCols", info.TileCacheInfo.TileCols.ToString(invariant));
					writer.WriteElementString("TileRows", info.TileCacheInfo.TileRows.ToString(invariant));
					writer.WriteElementString("DPI", info.TileCacheInfo.Dpi.ToString(invariant));
					writer.WriteStartElement("LODInfos");
					// LevelID counts from 0 in list order, so ScaleLevels must already be in the
					// wanted level order.
					for (int level = 0; level < info.ScaleLevels.Count; level++)
					{
						writer.WriteStartElement("LODInfo");
						writer.WriteElementString("LevelID", level.ToString(invariant));
						writer.WriteElementString("Scale", info.ScaleLevels[level].ToString(invariant));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					// CacheStorageInfo is nested inside TileCacheInfo, which is where
					// GetTilingSchemeInfoFromXmlFile looks for it.
					writer.WriteStartElement("CacheStorageInfo");
					// The integer is cast back to the enum, so its name is written, which matches
					// the reader's exact-name IsDefined check.
					writer.WriteElementString("StorageFormat", ((esriMapCacheStorageFormat)info.CacheStorageInfo.StorageFormat).ToString());
					writer.WriteElementString("PacketSize", info.CacheStorageInfo.PacketSize.ToString(invariant));
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteStartElement("TileImageInfo");
					writer.WriteElementString("CacheTileFormat", info.TileImageInfo.ImageFormat);
					writer.WriteElementString("CompressionQuality", info.TileImageInfo.CompressionQuality.ToString(invariant));
					writer.WriteElementString("Antialiasing", info.TileImageInfo.IsAntiAliased ? "true" : "false");
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				// folder ends in Layers, so its parent directory is the service's cache folder.
				status = Path.GetDirectoryName(folder);
				return true;
			}
			catch (Exception ex)
			{
				status = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// The server context is created for serviceToBeMatched, while the map name comes from
		/// serviceName's configuration. There is no catch block, so errors propagate after the
		/// finally releases the references. Returns true with an empty status when the map is
		/// fixed-scale.
		/// </summary>
		public bool CanLoadTilingSchemeFromMatchingMapService(string serviceName, 
			string serviceToBeMatched, out string status)
		{
			status = string.Empty;
			bool retVal = true;

			IServerContext m_context = null;			
			IServerObjectConfiguration2 m_configuration = null;
			IPropertySet m_props = null;
			IMapServer m_mapServer = null;
			ITiledMapServer m_tiledMapServer = null;

			try 
			{
				m_context = _svrManager.CreateServerContext(serviceToBeMatched, "MapServer");
				m_configuration = (IServerObjectConfiguration2)_svrAdmin.GetConfiguration(serviceName, "MapServer");
				m_props = m_configuration.Properties;

				m_mapServer = m_context.ServerObject as IMapServer;

				m_tiledMapServer = m_mapServer as ITiledMapServer;

				string mapName = GetMapName(m_mapServer, m_props);

				bool hasBeenCached = m_tiledMapServer.IsFixedScaleMap(mapName);
				if (!hasBeenCached)
				{
					status = "Service has not been cached";
					return false;
				}
			}
			finally
			{
				ReleaseComObject(m_props);
				ReleaseComObject(m_configuration);
				ReleaseComObject(m_mapServer);
				ReleaseComObject(m_tiledMapServer);
				ReleaseComObject(m_context);
			}

			return retVal;
		}

		/// <summary>
		/// A map cooker's default LODs give the first scale, which is then snapped to
		/// predefined_scales. Errors are logged and the list built so far is returned, usually
		/// empty.
		/// </summary>
		public List<double> GetSuggestedCacheLevels(string serviceName, int numLevels)
		{
			List<double> levels = new List<double>();

			IServerContext m_context = null;
			IServerObjectConfiguration2 m_configuration = null;
			IPropertySet m_props = null;
			IMapServer m_mapServer = null;
			IMapServerInit2 m_mapServerInit2 = null;
			IMapServerObjects m_mapServerObjects = null;
			IMap m_pMap = null;
			IMapCooker m_mapCooker = null;
			ESRI.ArcGIS.Carto.ITileCacheInfo m_tileCacheInfo = null;
			ILODInfos pLODInfos = null;
			ILODInfo pLODInfo = null;
			IMapCookerX mapCookerX = null;

			try 
			{
				m_context = _svrManager.CreateServerContext(serviceName, "MapServer");
				m_configuration = (IServerObjectConfiguration2)_svrAdmin.GetConfiguration(serviceName, "MapServer");
				m_props = m_configuration.Properties;

				m_mapServer = m_context.ServerObject as IMapServer;
				m_mapServerObjects = m_context.ServerObject as IMapServerObjects;

				m_mapServerInit2 = m_context.ServerObject as IMapServerInit2;

				// The physical cache directory is used only to connect the cooker.
				string m_cacheDir = m_mapServerInit2.PhysicalCacheDirectory;

				// NaN marks that no anchor scale was found, for example when the map is null, and
				// in that case the result is an empty list.
				double testScale = double.NaN;

				string mapName = GetMapName(m_mapServer, m_props);

				if (m_mapServerObjects == null)
				{
					mapCookerX = m_context.CreateObject("esriCartoX.MapCookerX") as IMapCookerX;

					mapCookerX.ConnectX(m_cacheDir, mapName, m_mapServer);

					m_mapCooker = mapCookerX as IMapCooker;
					
					//  Calling IMapCooker::SetDefaultLODInfos will
					//  set the specified number of levels in the TileCacheInfo,
					//  using geometrically correct increasing values per level.
					m_mapCooker.SetDefaultLODInfos(numLevels);
					
					//  Get the altered TileCacheInfo from the IMapCooker
					m_tileCacheInfo = m_mapCooker.TileCacheInfo;
					
					pLODInfos = m_tileCacheInfo.LODInfos;
					pLODInfo = pLODInfos.get_Element(0);
					testScale = pLODInfo.Scale;
				}
				else
				{
					m_pMap = m_mapServerObjects.get_Map(mapName);
					if (m_pMap != null)
					{
						m_mapCooker = m_context.CreateObject("esriCarto.MapCooker") as IMapCooker;
						m_mapCooker.Connect(m_cacheDir, mapName, m_pMap);
						//  Calling IMapCooker::SetDefaultLODInfos will
						//  set the specified number of levels in the TileCacheInfo,
						//  using geometrically correct increasing values per level.
						m_mapCooker.SetDefaultLODInfos(numLevels);
					
						//  Get the altered TileCacheInfo from the IMapCooker
						m_tileCacheInfo = m_mapCooker.TileCacheInfo;
					
						pLODInfos = m_tileCacheInfo.LODInfos;
						pLODInfo = pLODInfos.get_Element(0);
						testScale = pLODInfo.Scale;
					}
				}
				
				//  Now that we have a scale, we have to find the closest matching scales
				if (!testScale.Equals(double.NaN))
				{
					int m_ArcGISIndex=0;
					// Finds the first ladder value larger than testScale. Example: 300000 stops at
					// index 15 (500000). A scale of 500000000 or more leaves the index at 26.
					for (m_ArcGISIndex = 0; m_ArcGISIndex < num_predefined_scales; m_ArcGISIndex++)
					{
						//  Need to find where this scale is in the ArcGIS scales - is not exact
						if (testScale < predefined_scales[m_ArcGISIndex]) 
							break;
					}

					// Walks down the ladder. Example: index 15 with numLevels 3 gives 500000,
					// 250000, 125000. Leaving 0..25 ends the list early, so testScale 10 gives
					// only [25] and index 26 gives nothing.
					for (int i = 0; i < numLevels; i++)
					{
						if (m_ArcGISIndex < 0 || m_ArcGISIndex > 25)
							break;

						levels.Add(predefined_scales[m_ArcGISIndex--]);
					}
				}

			}
			catch (Exception ex) 
			{
				LogManager.LogMessage(ex.Message + "\r\n" + ex.StackTrace, 
					LogType.ltError);
			}
			finally
			{
                ReleaseComObject(pLODInfo);
                ReleaseComObject(pLODInfos);
                ReleaseComObject(m_tileCacheInfo);
                ReleaseComObject(m_mapCooker);
                ReleaseComObject(mapCookerX);
                ReleaseComObject(m_pMap);
                ReleaseComObject(m_mapServerObjects);
                ReleaseComObject(m_mapServer);
                ReleaseComObject(m_props);
                ReleaseComObject(m_mapServerInit2);
                ReleaseComObject(m_configuration);
                ReleaseComObject(m_context);
			}

			return levels;
		}


		#endregion //IMapServicesCacheManager Members
		
		#region Private Members
		/// <summary>
		/// Uses the configured DataFrame property, and falls back to the server's default map name
		/// only when reading that property throws.
		/// </summary>
		private string GetMapName(IMapServer mapServer, IPropertySet ipProps)
		{
			string mapName = string.Empty;
			try
			{
				mapName = (string)ipProps.GetProperty("DataFrame");
			}
			catch
			{
				mapName = mapServer.DefaultMapName;
			}

			return mapName;
		}

		/// <summary>
		/// Convert an ESRI.ArcGIS.Carto.ITileImageInfo object to an 
		/// ESRI.ArcGIS.Manager.ServerManager.ITileImageInfo object.
		/// </summary>
		/// <param name="pTII">a ESRI.ArcGIS.Carto.ITileImageInfo</param>
		/// <returns>an ESRI.ArcGIS.Manager.ServerManager.ITileImageInfo.</returns>
		private ITileImageInfo ConvertTileImageInfo(ESRI.ArcGIS.Carto.ITileImageInfo pTII)
		{
			// A null source returns an object holding only its defaults.
			TileImageInfo ti = new TileImageInfo();

			if (pTII != null)
			{
				ti.ImageFormat = pTII.Format;
				ti.CompressionQuality = pTII.CompressionQuality;

				// Anti-aliasing is read through ITileImageInfo2.
				ITileImageInfo2 pTII2 = pTII as ITileImageInfo2;
				ti.IsAntiAliased = pTII2.Antialiasing;
			}

			return ti;
		}

		/// <summary>
		/// Convert an ESRI.ArcGIS.Carto.TileCacheInfo object to an 
		/// ESRI.ArcGIS.Manager.ServerManager.ITileCacheInfo object.
		/// </summary>
		/// <param name="pTCI">a ESRI.ArcGIS.Carto.ITileCacheInfo</param>
		/// <returns>an ESRI.ArcGIS.Manager.ServerManager.ITileCacheInfo.</returns>
		private ITileCacheInfo ConvertTileCacheInfo(ESRI.ArcGIS.Carto.ITileCacheInfo pTCI)
		{
			// A null source returns defaults; the origin is copied only when the cache info has
			// one.
			TileCacheInfo ti = new TileCacheInfo();

			if (pTCI != null)
			{
				ti.Dpi = pTCI.Dpi;

				IPoint origin = pTCI.Origin;
				if (origin != null)
				{
					ti.TileOriginX = origin.X;
					ti.TileOriginY = origin.Y;
				}

				ti.TileCols = pTCI.TileCols;
				ti.TileRows = pTCI.TileRows;
			}

			return ti;
		}

		/// <summary>
		/// The storage format is kept as its integer value, which WriteCacheStateProperties casts
		/// back to the enum name.
		/// </summary>
		private ICacheStorageInfo ConvertCacheStorageInfo(ESRI.ArcGIS.Carto.ICacheStorageInfo pCSI)
		{
			CacheStorageInfo ti = new CacheStorageInfo();

			if (pCSI != null)
			{
				ti.PacketSize = pCSI.PacketSize;
				ti.StorageFormat = (int)pCSI.StorageFormat;
			}

			return ti;
		}

		/// <summary>
		/// Returns the top leftmost corner of the given map.
		/// </summary>
		/// <returns>an ESRI.ArcGIS.Geometry.IPoint.</returns>
		private IPoint GetDefaultTileOrigin(IServerContext context, IMap pMap)
		{
			IPoint pTileOrigin;
			
			//	First get the top leftmost corner of the map
			ISpatialReference pSpatialReference = pMap.SpatialReference;
			
			// An unknown coordinate system has no usable domain, so the full extent is doubled
			// about its centre. Example: 0..100 by 0..50 becomes -50..150 by -25..75, giving the
			// origin (-50, 75).
			if (pSpatialReference is IUnknownCoordinateSystem)
			{
				IEnvelope pEnv = (pMap as IActiveView).FullExtent;
				pEnv.Expand(2.0, 2.0, true);

				pTileOrigin = pEnv.UpperLeft;
			}
			else
			{
				double upperLeftX, upperLeftY, lowerRightX, lowerRightY;
				// Otherwise the origin is the domain's XMin and YMax, which are in GetDomain's
				// XMin, XMax, YMin, YMax out order.
				pSpatialReference.GetDomain(
						out upperLeftX, out lowerRightX,
						out lowerRightY, out upperLeftY);

				pTileOrigin = context.CreateObject("esriGeometry.Point") as IPoint;
				pTileOrigin.PutCoords(upperLeftX, upperLeftY);
			}
			
			return pTileOrigin;				
		}

		/// <summary>
		/// Check to see if the service contains the ArcGIS 9.3 caching properties.
		/// </summary>
		private bool ServiceHasNewCacheProperties(IPropertySet ipProps, out bool m_bIsCached,
			out bool m_bCacheOnDemand, out bool m_bClientCachingAllowed,
			out bool m_bIgnoreCache, out bool m_bUseLocalCacheDir)
		{
			// Each missing property makes the result false, but the remaining properties are still
			// read. ClientCachingAllowed defaults to true, and the others default to false.
			bool bRetVal = true;
			m_bIsCached = false;
			m_bCacheOnDemand = false;
			m_bClientCachingAllowed = true;
			m_bIgnoreCache = false;
			m_bUseLocalCacheDir = false;
			try
			{
				object oProp = ipProps.GetProperty("IsCached");
				if (oProp != null)
				{
					m_bIsCached = Convert.ToBoolean(oProp);
				}
				else
				{
					bRetVal = false;
				}
				oProp = ipProps.GetProperty("CacheOnDemand");
				if (oProp != null)
				{
					m_bCacheOnDemand = Convert.ToBoolean(oProp);
				}
				else
				{
					bRetVal = false;
				}
				oProp = ipProps.GetProperty("ClientCachingAllowed");
				if (oProp != null)
				{
					m_bClientCachingAllowed = Convert.ToBoolean(oProp);
				}
				else
				{
					bRetVal = false;
				}
				oProp = ipProps.GetProperty("UseLocalCacheDir");
				if (oProp != null)
				{
					m_bUseLocalCacheDir = Convert.ToBoolean(oProp);
				}
				else
				{
					bRetVal = false;
				}
				oProp = ipProps.GetProperty("IgnoreCache");
				if (oProp != null)
				{
					m_bIgnoreCache = Convert.ToBoolean(oProp);
				}
				else
				{
					bRetVal = false;
				}
			}
			catch
			{
				// The outs keep whatever values were read before the exception.
				bRetVal = false;
			}

			return bRetVal;
		}		
		#endregion
	}
	#endregion
}
