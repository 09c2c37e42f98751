/*
 * Produces the KML for a map service. When the service has a tile cache, it writes a Document
 * whose Region, NetworkLinks and GroundOverlays form a level-of-detail hierarchy. Each tile of the
 * handler's TileGrid becomes a link to a deeper regions .kmz request, and each of the handler's
 * TileCells becomes an image overlay. Without a tile cache, it writes one NetworkLink that has the
 * viewer fetch a KMZ image of its current view from the service's export endpoint. Extents, pixel
 * thresholds and tile data all come from the handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources.AGS;
using ESRI.ArcGIS.REST.MapServer.KML;
using System.Web.Script.Serialization;
using System.Web;

namespace ESRI.ArcGIS.REST.MapServer
{   
    internal class MapServerKmlFormatter : KmzFormatter
    {
        private MapServerKmlRequestHandler handler;

        #region Constructor

        public MapServerKmlFormatter(MapServerKmlRequestHandler handler, string filename)
            : base(handler, filename)
		{
            this.handler = handler;
		}

		#endregion

		#region KmlFormatter implementation

		/// <summary>
		/// The presence of tile cache info alone chooses between the tiled region output and the
		/// single dynamic export link.
		/// </summary>
		protected override void WriteKmlContent(XmlTextWriter writer)
		{
            if (handler.MapInfo.TileCacheInfo != null)
            {
                WriteRegions(writer);
            }
            else
            {
                WriteRasters(writer);
            }            
		}		

        private void WriteRegions(XmlTextWriter writer)
        {					
			// The TileRows value serves as the tile size for the default level-of-detail
			// thresholds. With 256, minLodPixels defaults to 256 and maxLodPixels to 768, while
			// both fade extents default to -1 when the handler gives none.
			int tileSize = handler.MapInfo.TileCacheInfo.TileRows;

            writer.WriteStartElement("Document");
            writer.WriteElementString("name", handler.RegionName);           
            WriteLookAt(writer);
			WriteRegion(writer, handler.RegionExtent, handler.MinLodPixels ?? tileSize, handler.MaxLodPixels ?? tileSize * 3, handler.MinFadeExtent ?? -1, handler.MaxFadeExtent ?? -1);
			
			TileGrid tileGrid = handler.TileGrid;
			if (tileGrid != null)
			{
			  // Row and column bounds are inclusive, so a grid two rows by three columns yields
			  // six calls; cells returned as null are skipped inside WriteNetworkLink.
			  for (int row = tileGrid.StartRow; row <= tileGrid.EndRow; row++)
			  {
				  for (int col = tileGrid.StartCol; col <= tileGrid.EndCol; col++)
				  {
					  WriteNetworkLink(writer, tileSize, tileGrid.GetCell(row, col), tileGrid.Lod.LevelID, row, col);
				  }
			  }
			}
            
            WriteGroundOverlays(writer);
            
            writer.WriteEndElement();
        }

        private void WriteLookAt(XmlTextWriter writer)
        {
            // The camera position is written only when the handler has no tile cells.
            if (handler.TileCells != null && handler.TileCells.Count > 0)
                return;
            double xMin, yMin, xMax, yMax;
            xMin = handler.RegionExtent.XMin;
            yMin = handler.RegionExtent.YMin;
            xMax = handler.RegionExtent.XMax;
            yMax = handler.RegionExtent.YMax;
            // Range is the absolute extent width times a fixed factor, rounded to an int. An
            // extent from -10 to 10 has width 20, giving 2446300, with the camera centred at
            // longitude 0 and the latitude midpoint.
            double range = xMax - xMin;
            range = range < 0 ? -range : range;
            double longitude = (xMax + xMin) / 2.0;
            double latitude = (yMax + yMin) / 2.0;

            writer.WriteStartElement("LookAt");
            writer.WriteElementString("longitude", string.Format("{0}", longitude.ToString(CultureInfo.InvariantCulture)));
            writer.WriteElementString("latitude", string.Format("{0}", latitude.ToString(CultureInfo.InvariantCulture)));
            writer.WriteElementString("altitude", "0");
            writer.WriteElementString("range", string.Format("{0}", Convert.ToInt32(range * 122315.00).ToString()));
            writer.WriteElementString("tilt", "0");
            writer.WriteElementString("heading", "0");
            writer.WriteEndElement();
        }

        private void WriteGroundOverlays(XmlTextWriter writer)
        {
            // Without tile cells no overlays are written, and TileCacheInfo is not read.
            if (handler.TileCells == null)
            {
                return ;
            }
            int tileSize = handler.MapInfo.TileCacheInfo.TileRows;
            // Each key holds level, row and column in that order, so a key of {3, 5, 7} names the
            // overlay "3-5-7".
            foreach (KeyValuePair<int[], TileCell> pair in handler.TileCells)
            {
                int[] key = pair.Key;
                TileCell cell = pair.Value;

                EnvelopeN env = cell.GeogEnvelope;

                // The deepest level gets maxLodPixels -1, which in KML means no upper limit, so
                // its tiles stay visible however close the view gets. Other levels fall back to
                // the handler's value, or to three times the tile size.
                int? maxLodPixels = (key[0] == handler.MaxLevel) ? -1 : handler.MaxLodPixels;
                
                writer.WriteStartElement("GroundOverlay");
                writer.WriteElementString("name", string.Format("{0}-{1}-{2}", key[0], key[1], key[2]));
                WriteRegion(writer, env, handler.MinLodPixels ?? tileSize, maxLodPixels ?? tileSize * 3, handler.MinFadeExtent ?? -1, handler.MaxFadeExtent ?? -1);
                // Draw order rises with level, e.g. level 3 draws at 5, so finer tiles paint over
                // coarser ones.
                writer.WriteElementString("drawOrder", (key[0] + 2).ToString());
                writer.WriteStartElement("Icon");
                writer.WriteElementString("href", cell.URL);
                writer.WriteEndElement();
                writer.WriteStartElement("LatLonBox");
                writer.WriteElementString("north", env.YMax.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("south", env.YMin.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("east", env.XMax.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("west", env.XMin.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

		private void WriteNetworkLink(XmlTextWriter writer, int tileSize, TileCell cell, int levelID, int row, int col)
		{if (cell != null)
			{int? maxLodPixels = (levelID == handler.MaxLevel) ? -1 : handler.MaxLodPixels;
			    string regionName = string.Format("{0}-{1}-{2}", levelID, row, col);
			    string query = Context.Request.QueryString.Count > 0 ? Context.Request.QueryString.ToString() : null;
			    // Level 2, row 5, column 7 gives ".../MapServer/kml/regions/2-5-7.kmz?" followed
			    // by the current query, so the child request sees the same parameters; with no
			    // query the URL ends in a bare "?". onRegion makes the viewer load the link only
			    // once its Region becomes active.
			    string url = string.Format("{0}/{1}/{2}/kml/regions/{3}.kmz?{4}", handler.ServicesApplicationPath, handler.MapServiceName, "MapServer", regionName, query ?? "");			    writer.WriteStartElement("NetworkLink");			    writer.WriteElementString("open", "1");			    writer.WriteElementString("name", regionName);				WriteRegion(writer, cell.GeogEnvelope, handler.MinLodPixels ?? tileSize, maxLodPixels ?? tileSize * 3, handler.MinFadeExtent ?? -1, handler.MaxFadeExtent ?? -1);			    writer.WriteStartElement("Link");			    writer.WriteElementString("href", url);			    writer.WriteElementString("viewRefreshMode", "onRegion");			    writer.WriteElementString("viewFormat", "");			    writer.WriteEndElement();			    writer.WriteEndElement();			}		}

		/// <summary>
		/// Writes the Lod thresholds before the LatLonAltBox bounds, both inside one Region
		/// element; the box takes north and south from the envelope's Y values and east and west
		/// from its X values, in the invariant culture so the decimal point is always '.'.
		/// </summary>
		private void WriteRegion(XmlTextWriter writer, EnvelopeN env, int minLodPixels, int maxLodPixels, int minFadeExtent, int maxFadeExtent)
		{			writer.WriteStartElement("Region");			writer.WriteStartElement("Lod");			writer.WriteElementString("minLodPixels", minLodPixels.ToString());			writer.WriteElementString("maxLodPixels", maxLodPixels.ToString());
			writer.WriteElementString("minFadeExtent", minFadeExtent.ToString());
			writer.WriteElementString("maxFadeExtent", maxFadeExtent.ToString()); 			writer.WriteEndElement();
			writer.WriteStartElement("LatLonAltBox");
			writer.WriteElementString("north", env.YMax.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("south", env.YMin.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("east", env.XMax.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString("west", env.XMin.ToString(CultureInfo.InvariantCulture));
			writer.WriteEndElement();			writer.WriteEndElement();		}

        private void WriteRasters(XmlTextWriter writer)
        {
            // The export URL carries no query; its parameters go into viewFormat, which the viewer
            // appends when it requests the image.
            string requestNS = string.Format("{0}/{1}/{2}/export", handler.ServicesApplicationPath, handler.MapServiceName, "MapServer");
            // The bracketed tokens are placeholders that the viewer replaces with the view's
            // bounds and pixel size. The element writer XML-escapes the query string, since it
            // ends up inside an element's text.
            string extraParams = string.Format(@"f=kmz&bboxSR=4326&imageSR=4326&transparent=true&bbox=[bboxWest],[bboxSouth],[bboxEast],[bboxNorth]&size=[horizPixels],[vertPixels]&{0}", Context.Request.QueryString.ToString());
            EnvelopeN initialExtent = handler.MapInfo.GeogInitialExtent;
            EnvelopeN fullExtent = handler.MapInfo.GeogFullExtent;

            writer.WriteStartElement("NetworkLink");
            writer.WriteElementString("open", "1");
            writer.WriteElementString("name", handler.MapServiceName);
            writer.WriteStartElement("LookAt");
            // The camera is centred on the initial extent, with range equal to its width times a
            // fixed factor (a width of 2 gives 130000). The Region below uses the full extent
            // instead.
            writer.WriteElementString("longitude", ((initialExtent.XMin + initialExtent.XMax) / 2.0).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("latitude", ((initialExtent.YMin + initialExtent.YMax) / 2.0).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("range", ((initialExtent.XMax - initialExtent.XMin) * 65000.0).ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
            writer.WriteStartElement("Region");
            writer.WriteStartElement("LatLonAltBox");
            writer.WriteElementString("north", fullExtent.YMax.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("south", fullExtent.YMin.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("east", fullExtent.XMax.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString("west", fullExtent.XMin.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
            writer.WriteStartElement("Lod");
            // When unset, the thresholds default to 128 and -1, so the link activates once the
            // region covers 128 pixels and has no upper limit.
            writer.WriteElementString("minLodPixels", (handler.MinLodPixels ?? 128).ToString());
            writer.WriteElementString("maxLodPixels", (handler.MaxLodPixels ?? -1).ToString());
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("Url");
            // onStop with viewRefreshTime 2 makes the viewer request a fresh image two seconds
            // after the camera stops moving.
            writer.WriteElementString("viewRefreshMode", "onStop");
            writer.WriteElementString("viewRefreshTime", "2");
            writer.WriteElementString("href", requestNS);
            writer.WriteElementString("viewFormat", extraParams);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

		#endregion
		#region BreadCrumbs

		protected override void WriteBreadcrumbs()
		{
			BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
		}

        #endregion
    }
}
