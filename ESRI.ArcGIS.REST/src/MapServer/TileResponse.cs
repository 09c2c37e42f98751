/*
 * Writes a map tile image to the HTTP response. When the handler has no tile, WriteResponse falls
 * back to a blank tile downloaded from a path the map info gives for the level, and answers 404 if
 * none is found. It answers 304 when tile ETags are on and If-None-Match equals the tile hash.
 * Otherwise it writes the bytes and then the headers.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
  internal class TileResponse : ResponseFormatter
  {
    private TileRequestHandler handler;
    private string hash;
    private bool isBlankTile = false;
    private string blankTilePath;

    public TileResponse(TileRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteResponse()
    {

      if (handler.Tile == null)
      {
        // The blank tile replaces handler.Tile, so the hash and headers below describe the blank
        // tile.
        handler.Tile = GetBlankTile();
        isBlankTile = true;
        if (handler.Tile == null)
        {
          Context.Response.StatusCode = 404;
          return;
        }
      }

      if (handler.RestAppConfig.UseTileETags)
      {
        string etagContent = Context.Request.Headers["if-none-match"];

        if (etagContent != null)
        {
          if (Hash == etagContent)
          {
            Context.Response.Clear();
            Context.Response.StatusCode = 304;
            return;
          }
        }
      }

      // SetHeaders runs after the body is written, so it depends on the output not having been
      // flushed yet.
      Context.Response.OutputStream.Write(handler.Tile, 0, handler.Tile.Length);

      SetHeaders();
    }


    private void SetHeaders()
    {
      string imageExtension = handler.MapInfo.TileImageExtension;
      string imageType = null;
      if (String.Equals(imageExtension, "jpg", StringComparison.CurrentCultureIgnoreCase))
      {
        imageType = "image/jpg";
      }
      else if (String.Equals(imageExtension, "png", StringComparison.CurrentCultureIgnoreCase))
      {
        imageType = "image/png";
      }
      else if (String.Equals(imageExtension, "mixed", StringComparison.CurrentCultureIgnoreCase))
      {
        // A mixed cache takes the subtype from the handler, e.g. "png" gives image/png. Any other
        // extension leaves the content type null.
        imageType = "image/" + handler.ResponseTileFormat;
      }

      //resources caching
      if (handler.MapInfo.ClientCachingAllowed && !IsBlankTile)
      {
         // Blank tiles are always cacheable for 86400 seconds, one day; other tiles only when the
         // map info allows client caching.
         Context.Response.AddHeader("Cache-Control", "max-age=86400");
      }
      else if (IsBlankTile)
      {
        Context.Response.AddHeader("Cache-Control", "max-age=86400");
      }

      //etags
      if (handler.RestAppConfig.UseTileETags)
      {
        handler.SuppressETag = true; //bypass response caching which also handles the etags
        Context.Response.AddHeader("ETag", Hash);
      }

      Context.Response.AddHeader("Content-Type", imageType);
    }

    private byte[] GetBlankTile()
    {
      System.Net.WebClient wc = new System.Net.WebClient();

      if (String.IsNullOrEmpty(BlankTilePath))
      {
        return null;
      }

      return wc.DownloadData(BlankTilePath);
    }

    private string Hash
    {
      get
      {
        // Computed once per formatter from handler.Tile, so it must be read after any blank-tile
        // substitution.
        if (hash == null)
        {
          hash = RestUtils.GetHash(handler.Tile);
        }
        return hash;
      }
    }

    private bool IsBlankTile
    {
      get { return isBlankTile; }
    }

    private string BlankTilePath
    {
      get
      {
        if (String.IsNullOrEmpty(blankTilePath))
        {
          blankTilePath = this.handler.MapInfo.GetBlankTilePath(null, handler.Level, this.handler.MapInfo.TileImageExtension);
        }
        return blankTilePath;
      }
    }
  }
}
