using System;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST;

namespace ESRI.ArcGIS.REST.MapServer.KML
{
	/// <summary>
	/// A rectangle of cache tile indices at one level, covering the requested envelope and clipped
	/// to the map's full extent.
	/// </summary>
	internal class TileGrid
	{
		public TileGrid()
		{
		}
		/// <summary>
		/// Creates a regular grid of percomposed tiles, that is a subset of a whole cache, for a specified cache level and extent.  </summary>
		/// <param name="env"> </param>
		/// <param name="mi"> </param>
		/// <param name="layer"> </param>
		/// <param name="altVirtualDir"> </param>
		/// <param name="levelId"> </param>
		public static TileGrid CreateTileGrid(EnvelopeN env, MapInfo mi, string layer, string altVirtualDir, int levelId)
		{
			if (env == null || mi == null)
			{
				return null;
			}
			TileCacheInfo cacheInfo = mi.TileCacheInfo;
			if (cacheInfo == null)
			{
				return null;
			}
			// A negative levelId means the level is picked from the envelope's scale; otherwise
			// the given level must exist in the cache, or null is returned.
			LODInfo lod = levelId < 0 ? RestUtils.GetClosestLodInfo(env, cacheInfo) : RestUtils.GetLODInfoById(levelId, cacheInfo.LODInfos);
			if (lod == null)
			{
				return null;
			}

			// initialize portion of tiles that intersect env
			int[][] startEnd = RestUtils.GetBoundaryTileCoords(env, cacheInfo, lod.LevelID);
			// Expects two corners, [start][row,col] and [end][row,col]; anything else means no
			// usable grid.
			if (startEnd == null || startEnd.GetLength(0) != 2)
			{
				return null;
			}

			// make sure to clip grid to include tiles ONLY within map full extent
			int[][] clip = RestUtils.GetBoundaryTileCoords(mi.FullExtent, cacheInfo, lod.LevelID);

			TileGrid tileGrid = new TileGrid();
			tileGrid.mi = mi;
			tileGrid.env = env;
			tileGrid.layer = layer;
			tileGrid.altVirtualDir = altVirtualDir;
			tileGrid.lod = lod;
			// Each bound is clamped to the full-extent tiles, so no rows or columns are produced
			// outside the map. If the envelope lies wholly outside, start can exceed end, giving
			// an empty range.
			tileGrid.startRow = startEnd[0][0] < clip[0][0] ? clip[0][0] : startEnd[0][0];
			tileGrid.startCol = startEnd[0][1] < clip[0][1] ? clip[0][1] : startEnd[0][1];
			tileGrid.endRow = startEnd[1][0] > clip[1][0] ? clip[1][0] : startEnd[1][0];
			tileGrid.endCol = startEnd[1][1] > clip[1][1] ? clip[1][1] : startEnd[1][1];

			return tileGrid;
		}

		private MapInfo mi;
		private EnvelopeN env;
		private LODInfo lod;
		private String altVirtualDir;
		private string layer;

		private int startRow;
		private int startCol;
		private int endRow;
		private int endCol;

		public string AltVirtualDir
		{
			get
			{
				return altVirtualDir;
			}
		}

		public EnvelopeN Envelope
		{
			get
			{
				return env;
			}
		}

		public LODInfo Lod
		{
			get
			{
				return lod;
			}
		}

		public MapInfo MapInfo
		{
			get
			{
				return mi;
			}
		}

		public string Layer
		{
			get
			{
				return layer;
			}
		}

		public int EndCol
		{
			get
			{
				return endCol;
			}
		}

		public int EndRow
		{
			get
			{
				return endRow;
			}
		}

		public int StartCol
		{
			get
			{
				return startCol;
			}
		}

		public int StartRow
		{
			get
			{
				return startRow;
			}
		}


		/// <summary>
		/// Returns a cell in this grid.  No checks are made to test if row and col are within this grid's
		/// bounds. 
		/// </summary>
		/// <param name="row"> </param>
		/// <param name="col"> </param>
		public TileCell GetCell(int row, int col)
		{
			// Builds the tile's ground envelope and image URL for one row and column, with no
			// bounds check.
			EnvelopeN tileEnv = RestUtils.GetTileEnvelope(row, col, lod, mi.TileCacheInfo);
			string imgUrl = mi.GetTileUrl(layer, lod.LevelID, row, col, altVirtualDir);

			return new TileCell(imgUrl, tileEnv);
		}

		public override string ToString()
		{
			return String.Format("[Level: {0}] [Coords: [{1}, {2}] -- [{3}, {4}]]", lod.LevelID.ToString(), startRow.ToString(), startCol.ToString(), endRow.ToString(), endCol.ToString());
		}
	}
}
