/*
 * Handles the geometry service Union operation. The base class feeds query parameters to
 * ProcessQueryParameter, which parses sr and geometries into fields and records problems in Errors
 * instead of throwing. Result runs the union on the server only after both inputs have parsed. The
 * formatter chosen by GetFormatter reads Result and the raw strings back for output.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
	internal class UnionGeometryRequestHandler : GeometryServerRequestHandler
	{
		#region Members

		string inSRString = "";
		string inGeometriesString = "";
		SpatialReference sr;
		Geometry[] inGeometries;
		esriGeometryType? geomType;
		Geometry result;

		#endregion
		#region Constructor

		public UnionGeometryRequestHandler(HttpContext context, String folder, string geometryServiceName) : base(context, folder, geometryServiceName)
		{
			OperationName = "Union";
		}
		#endregion

		#region Methods
		/*
		 * Type of query: GET / definition
		 * Request URI Format:
		 *  http://servername:port/arcgis/rest/services/folder/geometry/GeometryServer/Union
		 *  
		 *  
		 * Available Web Methods:
		 *	-Union					
		 *   Request URI:
		 *		http://servername:port/arcgis/rest/folder/geometry/GeometryServer/Union?sr={sr}&amp;geometries={JSON geometries array}
		 *  Params: 
		 *		-sr  = client side spatial reference
		 *		-geometries = JSON geometry array
		 *  
		 *  Output: returns a geometry.
	 * */
		#endregion

		protected override ResponseFormatter GetFormatter()
		{
			switch (Format)
			{
				case "html":
					return new UnionGeometryHtmlFormatter(this);
				case "json":
					return new UnionGeometryJsonFormatter(this);
			}

			//Invalid type is returned if anything else
			return new UnionGeometryHtmlFormatter(this){RestException=RequestHandlerUtils.GetInvalidFormatException()};
		}

		public override ResponseCacheMode ResponseCacheMode
		{
			get { return ResponseCacheMode.DYNAMIC; }
		}

		public override string HelpPage
		{
			get { return RestConfig.Help.GeometryService.Union; }
		}

		public string SpatialReferenceString
		{
			get { return inSRString; }
		}


		public esriGeometryType? GeometryType
		{
			get { return geomType; }
		}

		public string InGeometriesString
		{
			get { return inGeometriesString; }
		}
		protected override void ProcessQueryParameter(string name, string value)
		{
			if (string.Compare(name, "sr", true) == 0)
				SetSpatialReference(value);
			else if (string.Compare(name, "geometries", true) == 0)
				SetInGeometries(value);
			else
				base.ProcessQueryParameter(name, value);
		}

		/// <summary>
		/// An empty value records a missing-parameter error and leaves both the raw string and the
		/// geometries unset. A parse failure keeps the raw string but records the parser's message.
		/// The geometry type found in the JSON comes back through geomType.
		/// </summary>
		private void SetInGeometries(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
				return;
			}
			inGeometriesString = value;
			try
			{
				inGeometries = RestUtils.JsonToGeometries2(value, true, out geomType);
			}
			catch (Exception ex)
			{
				Errors.Add(ex.Message);
			}
		}

		private void SetSpatialReference(string value)
		{
			// Stored before validation, so SpatialReferenceString reports exactly what was sent,
			// even when it is empty.
			inSRString = value;
			if (string.IsNullOrEmpty(value))
			{
				Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "sr"));
				return;
			}

			try
			{
				int srid;
				// A plain integer such as 4326 is treated as a well-known ID; anything else is
				// parsed as a spatial reference JSON object. Any failure becomes a single
				// invalid-parameter error.
				if (int.TryParse(inSRString, out srid))
					sr = RestUtils.WKIDToSpatialReference(srid);
				else
					sr = RestUtils.JsonStringToSpatialReference(inSRString);
			}
			catch
			{
				Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "sr"));
			}
		}

		public Geometry Result
		{
			get
			{
				// Computed lazily once and then cached. If either input failed to parse, nothing
				// is called and null is returned. A failed call adds its message to Errors and
				// leaves result null, so a later read calls the server again.
				if (result == null && inGeometries!=null && sr!=null)
					try
					{
						using (GeometryServerProxy proxy = GetProxy())
						{
							result = proxy.Union(sr, inGeometries);
						}
					}
					catch(MatchingETagException ex)
					{
						throw ex;
					}
					catch (Exception ex)
					{
						Errors.Add(ex.Message);
					}
				return result;
			}
		}
	}
}
