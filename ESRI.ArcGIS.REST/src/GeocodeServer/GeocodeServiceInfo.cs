/*
 * Gathers a geocode service's description once, when the object is constructed, and then serves it
 * through read-only getters. The constructor opens a server connection and a server context, then
 * uses a DCOM proxy to read the address fields, the single-line field, the candidate fields and
 * the locator properties. From these it decides whether intersection candidate fields are read,
 * and it takes the output spatial reference from the candidate geometry field. Description, web
 * capabilities and the KML flag come from the service configuration and the connection. Failures
 * while reading properties, the spatial reference or the configuration are swallowed, which leaves
 * an empty property set, a null value or an empty capability list.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.GeocodeServer
{
  internal class GeocodeServiceInfo
  {
    private Fields addressFields;
    private Fields candidateFields;
    private Fields intersectionCandidateFields;
    private Field singleLineAddressField;
    private PropertySet properties;
    private List<string> capabilities = new List<string>();
    private SpatialReference spatialReference;
    private string description;
    /// <summary>
    /// The initial value is always overwritten at the end of the constructor.
    /// </summary>
    private bool allowKml = true;
    /// <summary>
    /// Recomputed from the locator properties by SetAllowIntersectionCandidateFields before any
    /// use.
    /// </summary>
    private bool allowIntersectionFields = true;

    public GeocodeServiceInfo(string host, string serviceName, ESRI.ArcGIS.ADF.Identity identity, string userInfo)
    {
      AGSServerConnection serverConnection = new AGSServerConnection(host, identity, userInfo, true);
      IServerContext serverContext = serverConnection.ServerObjectManager.CreateServerContext(serviceName, "GeocodeServer");
      using (GeocodeServerDcomProxy proxy = new GeocodeServerDcomProxy(serverContext, true))
      {
        this.addressFields = proxy.GetAddressFields();
        // A null result becomes an empty Fields, so callers never see null here.
        if (addressFields == null)
          addressFields = new Fields();
        this.singleLineAddressField = proxy.GetSingleLineAddressField();
        this.candidateFields = proxy.GetCandidateFields(null);
        try
        {
          this.properties = proxy.GetLocatorProperties();
        }
        catch { }
        if (properties == null)
          properties = new PropertySet() { PropertyArray = new PropertySetProperty[0] };
        // This has to run after the properties are set, because it decides whether the
        // intersection fields are requested below.
        SetAllowIntersectionCandidateFields();

        // SOTerminalException as of 9.3.1
        if (AllowIntersectionCandidateFields)
          this.intersectionCandidateFields = proxy.GetIntersectionCandidateFields(null);

        try
        {
          // get output SR
          int geometryFieldIndex = RequestHandlerUtils.GetGeometryFieldIndex(candidateFields);
          // The spatial reference of the candidates' geometry field is the output spatial
          // reference. A missing field or definition throws, and the catch leaves it null.
          Field geometryField = candidateFields.FieldArray[geometryFieldIndex];
          this.spatialReference = geometryField.GeometryDef.SpatialReference;
        }
        catch {}
        try
        {
          // get capabilities
          IServerObjectConfigurationInfo2 configInfo = (IServerObjectConfigurationInfo2)serverConnection.ServerObjectManager.GetConfigurationInfo(serviceName, "GeocodeServer");
          this.description = configInfo.Description;
          string capabilitiesStr = configInfo.Info.GetProperty("WebCapabilities") as string;
          // For example, "Geocode,ReverseGeocode" gives two entries. Entries are not trimmed, so a
          // space after a comma stays part of the name and the exact Contains checks below will
          // not match it.
          if (!string.IsNullOrEmpty(capabilitiesStr))
            capabilities.AddRange(capabilitiesStr.Split(new char[] { ',' }));
        }
        catch {}
        allowKml = RestUtils.IsAnonymousTokenAccessAllowed(serverConnection);
      }
    }
    public Fields AddressFields { get { return this.addressFields; } }
    public Field SingleLineAddressField { get { return this.singleLineAddressField; } }
    public Fields CandidateFields { get { return this.candidateFields; } }
    public Fields IntersectionCandidateFields { get { return this.intersectionCandidateFields; } }
    public SpatialReference SpatialReference { get { return this.spatialReference; } }
    public PropertySet LocatorProperties { get { return this.properties; } }
    public string Description { get { return this.description; } }
    public List<string> Capabilities { get { return this.capabilities; } }
    public bool SupportsGeocodeCapability { get { return capabilities.Contains("Geocode"); } }
    public bool SupportsReverseGeocodeCapability { get { return capabilities.Contains("ReverseGeocode"); } }
    public bool AllowKml { get { return allowKml; } }
    public bool AllowIntersectionCandidateFields { get { return allowIntersectionFields; } }

    /// <summary>
    /// The flag is true only if a property named IntersectionConnectors, matched in any case, has a
    /// non-empty string value. Once it is set to true, a later match cannot reset it.
    /// </summary>
    private void SetAllowIntersectionCandidateFields()
    {
      allowIntersectionFields = false;
      foreach (PropertySetProperty property in properties.PropertyArray)
      {
        if (string.Compare(property.Key, "IntersectionConnectors", true) == 0)
        {
          string intersectionConnectors = property.Value as string;
          if (!string.IsNullOrEmpty(intersectionConnectors))
            allowIntersectionFields = true;
        }
      }
    }
  }
}
