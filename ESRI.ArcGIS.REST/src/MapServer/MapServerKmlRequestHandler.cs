/*
 * Prepares a KML response for a map service. With a tile cache it builds a region hierarchy;
 * without one it only sets a filename for a single raster response. Region work runs in the
 * constructor. The root takes its extent and closest level from the full map extent. A named
 * region "level-row-col" adds its own tile plus the tiles of up to two child levels to TileCells,
 * then builds TileGrid for the next level down. LOD and fade query parameters are stored for the
 * KML formatter to read through the getters.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.MapServer.KML;

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class MapServerKmlRequestHandler : MapServerRequestHandler
  {
    private string regionName;
    private int regionLevel;
    private EnvelopeN regionExtent;
    /// <summary>
    /// Keys are new arrays, compared by reference, so Add never fails on a duplicate key.
    /// </summary>
    private Dictionary<int[], TileCell> cells;
    private TileGrid grid;
    private string filename;
    private int? minLodPixels;
    private int? maxLodPixels;
    private int? minFadeExtent;
    private int? maxFadeExtent;
    private int? maxLevel;

    public MapServerKmlRequestHandler(HttpContext context, string folder, string mapServiceName)
      : base(context, folder, mapServiceName)
    {
      if(MapInfo.TileCacheInfo != null)
        GetRegions(null);
      else
        GetRasters();
    }
    public MapServerKmlRequestHandler(HttpContext context, string folder, string mapServiceName, string region)
      : base(context, folder, mapServiceName)
    {
      GetRegions(region);
    }
    public string RegionName { get { return regionName; } }
    public int RegionLevel { get { return regionLevel; } }
    public EnvelopeN RegionExtent { get { return regionExtent; } }
    public Dictionary<int[], TileCell> TileCells { get { return cells; } }
    public TileGrid TileGrid { get { return grid; } }
    public string Filename { get { return filename; } }
    public int MaxLevel
    {
      get
      {
        // This uses the last LODInfo's level and needs a tile cache; MaxLodPixels checks for one
        // before calling it.
        if (!maxLevel.HasValue)
          maxLevel = MapInfo.TileCacheInfo.LODInfos[MapInfo.TileCacheInfo.LODInfos.Length - 1].LevelID;
        return maxLevel.Value;
      }
    }
    public int? MinLodPixels { get { return minLodPixels; } }
    public int? MaxLodPixels
    {
      get
      {
        // For example, with a last level of 19, a region at level 19 gets -1 whatever the query
        // says.
        if (MapInfo.TileCacheInfo != null && regionLevel >= MaxLevel)
          return -1; // unlimited number of pixels for max level of details
        return maxLodPixels;
      }
    }
    public int? MinFadeExtent { get { return minFadeExtent; } }
    public int? MaxFadeExtent { get { return maxFadeExtent; } }

    protected override void ProcessQueryParameter(string name, string value)
    {
      int i;
      if (string.Compare(name, "minLodPixels", true) == 0)
      {
        if (int.TryParse(value, out i))
          minLodPixels = i;
      }
      else if (string.Compare(name, "maxLodPixels", true) == 0)
      {
        // Only the first parsed value is kept; later ones are ignored.
        if (!maxLodPixels.HasValue &&
          int.TryParse(value, out i))
          maxLodPixels = i;
      }
      else if (string.Compare(name, "minFadeExtent", true) == 0)
      {
        if (int.TryParse(value, out i))
          minFadeExtent = i;
      }
      else if (string.Compare(name, "maxFadeExtent", true) == 0)
      {
        if (int.TryParse(value, out i))
          maxFadeExtent = i;
      }
      else
      {
        base.ProcessQueryParameter(name, value);
      }
    }
    protected override ResponseFormatter GetFormatter()
    {
      return new MapServerKmlFormatter(this, filename);
    }
    private void GetRegions(string region)
    {
      try
      {
        if (!AreRegionsSupported())
        {
          // Unsupported regions leave cells, grid and filename null, with only the error recorded.
          Errors.Add(GetString("Rest_KmlRegionsNotSupported"));
          return;
        }

        cells = new Dictionary<int[], TileCell>();

        //
        // compute region LOD info
        //
        int[] regionInfos = null;
        if (region != null)
        {
          string[] regionInfoParts = region.Split(new char[] { '-' });
          // Too few parts or a non-numeric part throws here. The exception is logged below and
          // becomes an HttpException.
          regionInfos = new int[] { int.Parse(regionInfoParts[0]), int.Parse(regionInfoParts[1]), int.Parse(regionInfoParts[2]) };
          this.regionName = region;
          this.regionLevel = regionInfos[0];
        }
        else
        {
          // The root name comes from the service name, for example "Folder/My Map" becomes
          // "Folder_My_Map".
          this.regionName = this.MapServiceName.Replace(' ', '_').Replace('/', '_');
        }
        TileCacheInfo tileCacheInfo = MapInfo.TileCacheInfo;
        LODInfo[] lodInfos = tileCacheInfo.LODInfos;
        LODInfo clientLodInfo = null;
        if (regionInfos == null)
        {
          EnvelopeN mapFullExtent = MapServerInfo.FullExtent;
          SpatialReference mapSr = mapFullExtent.SpatialReference;
          // clipped to TCI extent to handle PCS TCIs
          if (mapSr != null && !(mapSr is GeographicCoordinateSystem))
            mapFullExtent = MapServerInfo.Extent;
          // The root level is whichever LOD is closest to the horizon-clipped extent.
          clientLodInfo = RestUtils.GetClosestLodInfo(RestUtils.ClipToHorizon(mapFullExtent), tileCacheInfo);
        }
        else
          clientLodInfo = RestUtils.GetLODInfoById(regionInfos[0], lodInfos);

        // The root uses the full extent clipped to the horizon; a named region uses its own tile
        // envelope at its level, row and column.
        EnvelopeN clientExtent = regionInfos == null ?
          RestUtils.ClipToHorizon(MapServerInfo.FullExtent) : RestUtils.GetTileEnvelope(regionInfos[1], regionInfos[2], clientLodInfo, tileCacheInfo);
        this.regionExtent = RestUtils.ToGeographicExtent(clientExtent);

        string folder = null;
        // A folder is built only for on-demand caches or when there is no virtual cache directory;
        // otherwise null is passed to GetTileUrl.
        if (this.MapInfo.CacheOnDemand || string.IsNullOrEmpty(this.MapInfo.VirtualCacheDir))
          folder = string.Format("{0}/{1}/{2}/{3}", ServicesApplicationPath, MapServiceName, "MapServer", Tile_Keyword);

        int regionLevelId = clientLodInfo.LevelID;
        int lodId = regionLevelId;
        //
        // compute this level tile cell and children
        //
        if (regionInfos != null)
        {
          cells.Add(regionInfos, new TileCell(MapInfo.GetTileUrl(null, regionInfos[0], regionInfos[1], regionInfos[2], folder), clientExtent));
          lodId++;

          int nbChildrenLevels = 3;
          // The condition allows two child levels. For example, region "5-10-12" adds the level 6
          // and 7 tiles that cover its extent, and stops early if a level or its grid is missing.
          for (int childLevel = regionLevelId + 1; childLevel < regionLevelId + nbChildrenLevels; childLevel++)
          {
            LODInfo childLODInfo = RestUtils.GetLODInfoById(childLevel, lodInfos);
            if (childLODInfo == null)
              break;
            TileGrid childTileGrid = TileGrid.CreateTileGrid(clientExtent, MapInfo, null, null, childLevel);
            if (childTileGrid == null)
              break;
            for (int row = childTileGrid.StartRow; row <= childTileGrid.EndRow; row++)
            {
              for (int col = childTileGrid.StartCol; col <= childTileGrid.EndCol; col++)
              {
                TileCell cell = new TileCell(MapInfo.GetTileUrl(null, childLevel, row, col, folder),
                  RestUtils.GetTileEnvelope(row, col, childLODInfo, tileCacheInfo));
                cells.Add(new int[] { childLevel, row, col }, cell);
              }
            }
            lodId++;
          }
        }

        //
        // fetch the first LOD with 0 tiles
        //
        LODInfo lod = RestUtils.GetLODInfoById(lodId, lodInfos);
        // After region 5 with both child levels, lodId is 8. For the root it is the closest level
        // itself. If that level does not exist, grid stays null.
        if (lod != null)
          this.grid = TileGrid.CreateTileGrid(clientExtent, MapInfo, null, null, lod.LevelID);

        this.filename = regionName;
      }
      catch (MatchingETagException e)
      {
        throw e;
      }
      catch (Exception e)
      {
        string msg = GetString("Rest_ErrorGeneratingKMLRegions");
        Logger.Error(msg, e);
        // Any other failure is logged with its cause, and the client gets only the generic
        // message.
        throw new HttpException(msg);
      }
    }
    private void GetRasters()
    {
      this.filename = this.MapServiceName.Replace(' ', '_').Replace('/', '_');
    }
    /// <summary>
    /// Geographic tile caches always qualify. A projected cache without a WKID qualifies when its
    /// WKT mentions mercator in any case, and one with a WKID qualifies when that ID is in the
    /// supported list.
    /// </summary>
    private bool AreRegionsSupported()
    {
      if (MapInfo.TileCacheInfo == null)
        return false;
      SpatialReference tciSr = MapInfo.TileCacheInfo.SpatialReference;
      if (tciSr == null) // shouldn't happen
        return false;
      if (tciSr is GeographicCoordinateSystem)
        return true;
      else
      {
        // PCS
        if (!tciSr.WKIDSpecified)
        {
          // legacy projected PCS
          return tciSr.WKT != null && tciSr.WKT.ToLower().Contains("mercator");
        }
        else
        {
          // newer PCS
          int? tciWkid = tciSr.WKID;
          return tciWkid.HasValue && Constants.SupportedRegionWKIDs.Contains(tciWkid.Value);
        }
      }
    }
  }
}
