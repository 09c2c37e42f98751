using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Serialization;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;
using System.IO;
using ESRI.ArcGIS.WebServices;

namespace ESRI.ArcGIS.REST.MapServer
{
  /// <summary>
  /// Represents a request to get a map service's tile.
  /// </summary>
  internal class TileRequestHandler : MapServerRequestHandler
  {
    //private variables
    private int level;    // level of details (i.e. scale or resolution)
    /// <summary>
    /// Row and column are in tiles at the given level.
    /// </summary>
    private int row;      // row number of tile
    private int col;      // column number of tile
    // tile needs to be fetched from cache on every http request, this caching
    // avoids it.
    private byte[] tile;
    private string responseTileFormat;


    public TileRequestHandler(HttpContext context, string folder, string mapServiceName,
      int level, int row, int col)
      : base(context, folder, mapServiceName)
    {
      this.level = level;
      this.row = row;
      this.col = col;

      // if tile format is mixed (i.e. it includes both jpg and png) then the response format is determined
      // based on the tile type.
      if (String.Compare(MapInfo.TileImageExtension, "MIXED", true) != 0)
      {
        // For MIXED caches the format stays null here and is set by GetTile from the tile found.
        responseTileFormat = MapInfo.TileImageExtension;
      }

    }

    #region public properties

    public int Col
    {
      get { return col; }
    }

    public int Row
    {
      get { return row; }
    }

    public int Level
    {
      get { return level; }
    }

    public byte[] Tile
    {
      get
      {
        // A null result (missing or out-of-bounds tile) is retried on every read, not cached.
        if (tile == null)
        {
          tile = GetTile();
        }

        return tile;
      }
      set
      {
        tile = value;
      }
    }

    public string ResponseTileFormat
    {
      get
      {
        return responseTileFormat;
      }
      set
      {
        responseTileFormat = value;
      }
    }

    #endregion

    protected override ResponseFormatter GetFormatter()
    {
      return new TileResponse(this);
    }

    private byte[] GetTile()
    {
      // Tiles outside the full extent at this level are never read or generated.
      if (!IsTileInBounds())
      {
        return null;
      }

      // if physical cache exists, download tile from there.
      // otherwise, try virtual cache if it exists. 
      // otherwise use soap request to download the tile data

      if (MapInfo.CacheStorageInfo.StorageFormat == esriMapCacheStorageFormat.esriMapCacheStorageModeCompact)
      {

        if (!String.IsNullOrEmpty(MapInfo.PhysicalCacheDir))
        {
          // Integer division rounds down to the bundle's first row and column, e.g. col 300 with
          // packet size 128 gives 256.
          long col_ = col / MapInfo.CacheStorageInfo.PacketSize * MapInfo.CacheStorageInfo.PacketSize;
          long row_ = row / MapInfo.CacheStorageInfo.PacketSize * MapInfo.CacheStorageInfo.PacketSize;
          string alllayers = "_alllayers";
          // Levels are zero-padded to two digits, e.g. level 5 gives "L05".
          string Llevel = this.level < 10 ? "L0" + this.level : "L" + this.level;
          // Bundle row and column are four-digit lowercase hex, e.g. 256 gives "C0100".
          string Crawcol = "C" + Convert.ToInt32(col_).ToString("x4");
          string Rrawrow = "R" + Convert.ToInt32(row_).ToString("x4");
          string bundlePath = MapInfo.PhysicalCacheDir + "\\" + alllayers + "\\" + Llevel + "\\" + Rrawrow + Crawcol + ".bundle";

          //handle case when tile is being generated on demand (the handler should wait 15 * 1500ms if and until the tile is generated)
          if (MapInfo.IsSupertileBeingGenerated(null, level, row, col))
          {
            Logger.Info(String.Format("TILE BEING GENERATED ON DEMAND. [{0},{1},{2:X},{3:X}]", MapServiceName, level, row, col));
            for(int i=0;i<15; i++)
            {
              System.Threading.Thread.Sleep(1500);
              if (!MapInfo.IsSupertileBeingGenerated(null, level, row, col))
              {
                Logger.Info("READING GENERATED TILE AFTER " + (i + 1) + " attempts.[" + MapServiceName + "," + level + "," + row + "," + col + "]");
                return GetTile();
              }
            }
            // After the timeout it still tries the bundle read below and may return null.
            Logger.Error("TILE NOT CREATED AFTER " + 15 + " ATTEMPTS. RESPONDING WITH 404.[" + MapServiceName + "," + level + "," + row + "," + col + "]");
          }
          TileReader srv = new TileReader();
          byte[] tileData;
          if (srv.QueryTile(bundlePath, row, col, out tileData))
          {
            // For mixed caches the format comes from the tile bytes, since the bundle name does
            // not show it.
            if (String.Compare(MapInfo.TileImageExtension, "mixed", true) == 0)
            {
              // PNG file header signature: 89 50 4E 47 0D 0A 1A 0A
              if (tileData[0] == 0x89 && tileData[1] == 0x50 &&
                  tileData[2] == 0x4E && tileData[3] == 0x47)
              {
                ResponseTileFormat = "png";
              }
              else
              {
                ResponseTileFormat = "jpg";
              }
            }

            return tileData;
          }

          // fall back to on-demand tile generation
          if (MapInfo.CacheOnDemand)
          {
            return GetOnDemandTile();
          }
        }
      }
      else // esriMapCacheStorageFormatExploded
      {
        if (String.Compare(MapInfo.TileImageExtension, "mixed", true) == 0)   // handle case where image format is mixed
        {
          // Tries the JPEG path first, then the PNG path, with ResponseTileFormat set to match the
          // file read.
          string relativePath = MapInfo.GetRelativePath(null, level, row, col, false);
          string absPath = String.Format("{0}/{1}", MapInfo.PhysicalCacheDir, relativePath);
          ResponseTileFormat = "jpg";
          if (!File.Exists(absPath))
          {
            relativePath = MapInfo.GetRelativePath(null, level, row, col, true);
            absPath = String.Format("{0}/{1}", MapInfo.PhysicalCacheDir, relativePath);
            ResponseTileFormat = "png";
          }

          // A tile found in neither format is generated on demand when allowed, otherwise null is
          // returned.
          if (!File.Exists(absPath))
          {
            if (MapInfo.CacheOnDemand)
            {
              return GetOnDemandTile();
            }

            Logger.Error("Error reading from physical cache directory");
            // do nothing fall out to return null.
          }
          else
          {
            try
            {
              return File.ReadAllBytes(absPath);
            }
            catch (Exception e)
            {
              Logger.Error("Error reading from physical cache directory", e);
              // do nothing fall out to return null.
            }
          }
        }
        else // image format is not mixed
        {
          // A single-format cache uses the configured extension to build the file path.
          string relativePath = MapInfo.GetRelativePath(null, level, row, col, MapInfo.TileImageExtension);
          // Sources are tried in order: physical directory, virtual directory URL, then the tile
          // service.
          if (!String.IsNullOrEmpty(MapInfo.PhysicalCacheDir))
          {
            string absPath = String.Format("{0}/{1}", MapInfo.PhysicalCacheDir, relativePath);
            if (File.Exists(absPath))
            {
              try
              {
                return File.ReadAllBytes(absPath);
              }
              catch (Exception e)
              {
                Logger.Error("Error reading from physical cache directory", e);
                // do nothing fall out to return null.
              }
            }
            else if(MapInfo.CacheOnDemand)
            {
              return GetOnDemandTile();
            }
            
            
          }
          else if (!String.IsNullOrEmpty(MapInfo.EncodedVirtualCacheDir))
          {
            // Checks the encoded virtual directory but builds the URL from the plain one.
            string url = String.Format("{0}/{1}", MapInfo.VirtualCacheDir, relativePath);
            WebClient tileClient = new WebClient();
            try
            {
              return tileClient.DownloadData(url);
            }
            catch (Exception e)
            {
              Logger.Error("Error reading from virtual cache directory", e);
              // do nothing fall out to return null.
            }
          }
          else
          {
            // With no cache directory, on-demand generation takes priority over the tile service
            // request.
            if (MapInfo.CacheOnDemand)
            {
              return GetOnDemandTile();
            }

            try
            {
              StringBuilder bldr = new StringBuilder(this.SoapUrl);
              bldr.AppendFormat("?mapname={0}", Context.Server.UrlEncode(MapName));
              bldr.AppendFormat("&level={0}", level);
              bldr.AppendFormat("&row={0}", row);
              bldr.AppendFormat("&column={0}", col);
              WebClient client = new WebClient();
              return client.DownloadData(bldr.ToString());
            }
            catch (Exception e)
            {
              Logger.Error("Error reading from tile handler", e);
              // do nothing fall out to return null.
            }
          }
        }
      }

      return null;
    }

    private byte[] GetOnDemandTile()
    {
      try
      {
        string tileHandler = this.SoapUrl;

        // With no cache directory, the tile service serves the tile rather than generating it
        // here.
        if (MapInfo.PhysicalCacheDir == null && MapInfo.VirtualCacheDir == null && tileHandler != null)
        {
          Logger.Info("DELEGATING TILE ACCESS TO WS HANDLER.[" + MapServiceName + "," + level + "," + row + "," + col + "]");
          StringBuilder bldr = new StringBuilder(this.SoapUrl);
          bldr.AppendFormat("?mapname={0}", Context.Server.UrlEncode(MapName));
          bldr.AppendFormat("&level={0}", level);
          bldr.AppendFormat("&row={0}", row);
          bldr.AppendFormat("&column={0}", col);
          WebClient client = new WebClient();
          return client.DownloadData(bldr.ToString());
        }
        // Only one request generates a supertile; others wait below and then read it from the
        // cache.
        if (!MapInfo.IsSupertileBeingGenerated(null, level, row, col))
        {
          Logger.Info(String.Format("GENERATING ON DEMAND TILE. [{0},{1},{2:X},{3:X}]", MapServiceName, level, row, col));
          return GenerateOnDemandTile();
        }

        //handle case when tile is being generated on demand (the handler should wait 15 * 1500ms if and until the tile is generated)
        for (int i = 0; i < 15; i++)
        {
          System.Threading.Thread.Sleep(1500);
          if (!MapInfo.IsSupertileBeingGenerated(null, level, row, col))
          {
            Logger.Info("READING GENERATED TILE AFTER " + (i + 1) + " attempts.[" + MapServiceName + "," + level + "," + row + "," + col + "]");
            // Calls GetTile again, which may return here if the tile is still missing.
            return GetTile();
          }
        }
        Logger.Error("TILE NOT CREATED AFTER " + 15 + " ATTEMPTS. RESPONDING WITH 404.[" + MapServiceName + "," + level + "," + row + "," + col + "]");
      }
      catch
      {
        return null;
      }
      return null;
    }

    private byte[] GenerateOnDemandTile()
    {
      using (MapServerProxy proxy = GetProxy())
      {
        // The "jpg" extension is sent as "jpeg"; other extensions pass through unchanged.
        string imgFormat = MapInfo.TileImageExtension == "jpg" ? "jpeg" : MapInfo.TileImageExtension;
        return proxy.GetMapTile(MapName, level, row, col, imgFormat);
      }
    }
    
    // checks whether the tile lies within the boundary tiles of the full extent at this level
    private bool IsTileInBounds()
    {
      try
      {
        int[][] boundaries = RestUtils.GetBoundaryTileCoords(MapInfo.FullExtent, MapInfo.TileCacheInfo, level);
        // boundaries[0] holds the minimum and boundaries[1] the maximum [row, col]; both ends are
        // inclusive.
        return (boundaries != null 
          && boundaries[0][0] <= row && row <= boundaries[1][0] 
          && boundaries[0][1] <= col && col <= boundaries[1][1]);
      }
      catch
      {
        // Any error computing the bounds counts as out of bounds, so no tile is served.
        return false;
      }
    }
  }
}
