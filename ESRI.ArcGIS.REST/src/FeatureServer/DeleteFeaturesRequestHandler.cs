/*
 * Parses delete-features parameters, decides whether to delete by object IDs or by query filter,
 * and performs the delete through a feature server proxy. ProcessQueryParameter stores each raw
 * string for redisplay and parses IDs, geometry type, spatial reference and spatial relation
 * straight away. The geometry itself is parsed lazily the first time InGeometry is read, after
 * inSR and the geometry type are known. Parse failures go into Errors, which CanExecute,
 * ExecuteDelete and the formatters check. ExecuteDelete fills deleteByIDResults for an ID delete;
 * a query-filter delete keeps no results.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.REST.FeatureServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
  #region DeleteFeaturesRequestHandler
  internal class DeleteFeaturesRequestHandler : FeatureLayerRequestHandler
  {
    internal string inObjectIdsStr = null;
    internal string inGeometryStr = null;
    internal string inGeometryTypeStr = null;
    internal string inSRStr = null;
    internal string inSpatialRelStr = null;
    internal string inWhereStr = null;

    internal int[] inObjectIds = null;
    internal ESRI.ArcGIS.ADF.ArcGISServer.Geometry inGeometry = null;
    internal esriGeometryType inGeometryType;
    internal SpatialReference inSR = null;
    internal esriSpatialRelEnum inSpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
    /// <summary>
    /// Set together with inGeometryType by GetGeometryType and later passed to GetGeometry.
    /// </summary>
    protected bool usingBbox = false;

    /// <summary>
    /// Filled only on the object-ID path of ExecuteDelete; it stays null for filter deletes and on
    /// failure.
    /// </summary>
    internal EditResult[] deleteByIDResults = null;

    public DeleteFeaturesRequestHandler(HttpContext context, string folder, string featureServiceName, int layerID)
      : base(context, folder, featureServiceName, layerID)
    {
      // Throws before any parameter is processed when the service does not allow editing.
      if (!FeatureServiceInfo.CanEdit)
        throw RequestHandlerUtils.GetUnsupportedOperationException("Editing");

      // Force disabling of etags in response, since we can just execute against server and check for errors.
      this.SuppressETag = true;
    }

    #region AbstractRequestHandler overrides

    public override string HelpPage
    {
      get
      {
        return RestConfig.Help.FeatureService.DeleteFeatures;
      }
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      if (String.Compare(name, "objectIds", true) == 0)
      {
        this.inObjectIdsStr = value;
        // A non-null inObjectIds makes DeleteType byObjectIDs, even if where or geometry is also
        // supplied; those are then ignored.
        this.inObjectIds = GetFeatureIDs(value);
      }

      else if (string.Compare(name, "geometry", true) == 0)
      {
        inGeometryStr = value;
      }

      else if (string.Compare(name, "where", true) == 0)
      {
        inWhereStr = value;
      }

      else if (string.Compare(name, "geometryType", true) == 0)
      {
        inGeometryTypeStr = value;
        GetGeometryType(value, out this.usingBbox, out this.inGeometryType);
      }

      else if (string.Compare(name, "inSR", true) == 0)
      {
        inSRStr = value;
        this.inSR = RequestHandlerUtils.GetSpatialReference("inSR", this.inSRStr, this, false);
      }

      else if (string.Compare(name, "spatialRel", true) == 0)
      {
        inSpatialRelStr = value;
        // When spatialRel is absent, the field keeps its Intersects default.
        inSpatialRel = GetSpatialRelation(value);
      }

      else
        base.ProcessQueryParameter(name, value);
    }

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new DeleteFeaturesHtmlFormatter(this);

        case "json":
          return new DeleteFeaturesJsonFormatter(this);

        // An unknown format still gets the HTML formatter, but carrying the invalid-format
        // exception.
        default:
          return new DeleteFeaturesHtmlFormatter(this)
          {
            RestException = RequestHandlerUtils.GetInvalidFormatException()
          };
      }
    }

    /// <summary>
    /// Returns inGeometry (may be null), after having potentially been set
    /// </summary>
    ESRI.ArcGIS.ADF.ArcGISServer.Geometry InGeometry
    {
      get
      {
        // The flag is set whether parsing succeeded or failed, so a bad geometry string is parsed,
        // and reported in Errors, only once.
        if (!this.hasSetInGeometry)
        {
          SetInGeometry();
          this.hasSetInGeometry = true;
        }

        return this.inGeometry;
      }
    }

    private bool hasSetInGeometry = false;
    private void SetInGeometry()
    {
      // Check if client provided an input geometry
      if (string.IsNullOrEmpty(inGeometryStr))
        return;  // Do nothing

      try
      {
        // When the table is not a GraphicFeatureLayer, inGeometry stays null and no error is
        // recorded.
        GraphicFeatureLayer featLayer = this.featureServiceInfo.GetDataObjectTable(this.tableID) as GraphicFeatureLayer;
        if (featLayer == null)
          return;

        SpatialReference layerSR = featLayer.SpatialReference;
        // For example, with no inSR, or with an inSR of unknown coordinate system, the geometry is
        // read in the layer's spatial reference.
        SpatialReference geometrySR = (this.inSR != null) ? this.inSR : layerSR;
        if (geometrySR is UnknownCoordinateSystem)
          geometrySR = layerSR;  // Treat unknown as featLayer spatial reference.

        // Get the InGeometry
        inGeometry = GetGeometry(inGeometryStr, inGeometryType, usingBbox, geometrySR);
      }
      catch
      {
        // Any exception from lookup or parsing becomes the same invalid-geometry message.
        string message = string.Format(GetString("Rest_ParamInvalid"), "geometry");
        this.Errors.Add(message);
        Errors.ErrorSummary = GetString("Rest_CanNotPerformDelete");
      }
    }

    internal FeatureServerDeleteType DeleteType
    {
      get
      {
        if (inObjectIds == null)
          return FeatureServerDeleteType.byQueryFilter;
        else
          return FeatureServerDeleteType.byObjectIDs;
      }
    }
    
    public override bool CanExecute()
    {

      if ((this.Errors.Count > 0))
        return false;

      // For example, a request with only where=1=1 can run, while one with all three parameters
      // empty cannot.
      return ((inObjectIds != null) || !string.IsNullOrEmpty(inGeometryStr) || !string.IsNullOrEmpty(inWhereStr));
    }

    #endregion

    internal enum FeatureServerDeleteType
    {
      byObjectIDs,
      /// <summary>
      /// byPrimaryKey shares byObjectIDs's value, so the two compare equal.
      /// </summary>
      byPrimaryKey = byObjectIDs,
      byQueryFilter
    }

    internal void ExecuteDelete()
    {
      if (!CanExecute())
      {
        Errors.Add(GetString("Rest_InvalidParameters"));
        return;
      }

      try
      {
        // The exception thrown here is caught below, so a GET with valid parameters is logged and
        // reported as a failed delete.
        if (Context.Request.HttpMethod == "GET")
          throw new InvalidOperationException(GetString("Rest_GETIsInvalidMethod"));

        using (FeatureServerProxy proxy = GetProxy())
        {
          if (this.DeleteType == FeatureServerDeleteType.byObjectIDs)
          {
            deleteByIDResults = proxy.DeleteByID(this.tableID, this.inObjectIds);
          }
          else
          {
            SpatialFilter filter = new SpatialFilter();
            // Reading InGeometry triggers parsing here. A null geometry combined with errors means
            // parsing failed, so no delete is sent; a null geometry without errors just means no
            // geometry was given.
            if (this.InGeometry == null && this.Errors.Count > 0)
              return;
            if (this.InGeometry != null)
            {
              filter.FilterGeometry = this.InGeometry;
              filter.SpatialRel = this.inSpatialRel;
            }
            // May be null when only a geometry was supplied.
            filter.WhereClause = this.inWhereStr;

            proxy.Delete(this.tableID, string.Empty, filter);
          }
        }
      }
      catch (Exception exc)
      {
        // The full exception goes to the log, while the client sees only the generic message.
        string msg = GetString("Rest_UnableToPerformDelete");

        Logger.Error(msg, exc);
        Errors.Add(msg);
      }
    }
  }
  #endregion
}
