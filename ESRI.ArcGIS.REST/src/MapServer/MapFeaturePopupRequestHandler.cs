/*
 * Serves the HTML popup for one map feature. The constructor does the work: if the layer has no
 * popup type it records an error, otherwise it asks the map server proxy for the popups of this
 * single feature id and keeps them. ExecuteRequest is therefore empty, and PopupString exposes the
 * first popup. The f parameter is also captured in outFormat, which picks between the raw HTML,
 * HTML and JSON formatters.
 */
using System;
using System.Web;
using System.Net;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapFeaturePopupRequestHandler : MapFeatureRequestHandler
    {
        private string[] popups;
        private string outFormat = "";

        public MapFeaturePopupRequestHandler(
            HttpContext context, string folder, string mapServiceName, int layerID, int featureID )
            : base( context, folder, mapServiceName, layerID, featureID )
        {
            if ( HTMLPopupType == esriServerHTMLPopupType.esriServerHTMLPopupTypeNone )
            {
                string message = string.Format( GetString( "Rest_ErrorHtmlPopupNotFound" ) );
                Logger.Error( message );
                Errors.Add( message );
            }
            else
            {
                try
                {
                    using (MapServerProxy proxy = GetProxy())
                    {
                        int[] featureIDs = new int[] { featureID };
                        // Failures while querying are logged and recorded in Errors, which makes
                        // CanExecute return false; only a MatchingETagException propagates.
                        popups = proxy.QueryHTMLPopups(MapName, layerID, featureIDs);
                    }
                }
                catch ( ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException mex )
                {
                    throw mex;
                }
                catch(Exception e)
                {
                    string message = string.Format(GetString("Rest_ErrorHtmlPopupNotFound"));
                    Logger.Error(message, e);                    
                    Errors.Add(message);
                }
            }
        }

        protected override void ProcessQueryParameter( string name, string value )
        {
            if ( string.Compare( name, "f", true ) == 0 )
            {
                // pjson is turned into json with Pretty enabled, and the rewritten value is also
                // what the base class receives.
                if ( string.Compare( value, "pjson", true ) == 0 )
                {
                    value = "json";
                    Pretty = true;
                }
                // Stored lowercased, so f=HTML selects the html case.
                outFormat = value.ToLower();
            }
            base.ProcessQueryParameter( name, value );
        }

        public string PopupString
        {
            get
            {
                // Null when no popups were fetched or the array is empty.
                if ( ( ( this.popups != null ) && ( this.popups.Length > 0 ) ) )
                {
                    return this.popups[0];
                }
                return null;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch ( this.outFormat )
            {
                case "html":
                    // Popups of type AsHTMLText are sent as raw HTML; other popup types go through
                    // the HTML formatter.
                    if ( this.HTMLPopupType == esriServerHTMLPopupType.esriServerHTMLPopupTypeAsHTMLText )
                    {
                        return new MapFeaturePopupRawHtmlFormatter( this );
                    }
                    else
                    {
                        return new MapFeaturePopupHtmlFormatter( this );
                    }
                case "json":
                    return new MapFeaturePopupJsonFormatter( this );
                // With no f parameter outFormat stays empty, which selects HTML.
                case "":
                    return new MapFeaturePopupHtmlFormatter( this );
                default:
                    // The error message names Format from the base class, not outFormat.
                    var formatter = new MapFeaturePopupHtmlFormatter( this );
                    formatter.RestException = new RestException(
                        string.Format( GetString( "Rest_UnsupportedFormat" ), Format ), null, HttpStatusCode.BadRequest );
                    return formatter;
            }
        }

        public override string HelpPage
        {
            get
            {
                return this.RestConfig.Help.MapService.Feature;
            }
        }

        public override bool CanExecute()
        {
            return this.Errors.Count <= 0;
        }

        protected internal override void ExecuteRequest() { /* retrieving popups in c'tor */ }
    }
}
