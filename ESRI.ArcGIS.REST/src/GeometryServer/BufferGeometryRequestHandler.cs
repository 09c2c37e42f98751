/*
 * Handles a geometry-service buffer request. Query parameters are matched by name, ignoring case,
 * and routed to setters. Each setter keeps the raw text for the formatters to echo back and parses
 * it into a spatial reference, a geometry array, a distance list or a union flag; bad or missing
 * input adds a message to Errors. A formatter is then chosen by Format and reads these properties.
 * OutGeometry runs the proxy's Buffer call the first time it is read, so all parameters must be
 * processed before that read; a successful result is cached.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Web;

    /// <summary>
    /// Handles Buffer, built from sr, geometries, distances and unionResults.
    /// </summary>
    internal class BufferGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// Raw texts start as empty strings, so the getters return "" rather than null when a
        /// parameter was never sent.
        /// </summary>
        private string inSRString = "";
        private string inGeometryString = "";
        private string distanceString = "";
        /// <summary>
        /// Stays null until geometries parse, and OutGeometry skips the proxy call while it is
        /// null.
        /// </summary>
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] inGeometry;
        /// <summary>
        /// Cache for the buffer result. It is filled only by a successful proxy call.
        /// </summary>
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] outGeometry;
        private SpatialReference sr;
        private double[] distances;
        /// <summary>
        /// Filled by JsonToGeometries through its out parameter, alongside inGeometry.
        /// </summary>
        private esriGeometryType geomType;
        private bool unionDissolvedGeometries;

        public BufferGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName) 
            : base(context, folder, geometryServiceName)
        {
            base.OperationName = "Buffer";
        }

        /// <summary>
        /// The format check is case-sensitive, so "JSON" or a null Format falls through to the HTML
        /// formatter carrying the invalid-format exception.
        /// </summary>
        protected sealed override ResponseFormatter GetFormatter()
        {
            string format;
            if ((format = Format) != null)
            {
                if (format == "html")
                    return new BufferGeometryHtmlFormatter(this);
                if (format == "json")
                    return new BufferGeometryJsonFormatter(this);
            }
            return new BufferGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ESRI.ArcGIS.REST.ResponseCacheMode.DYNAMIC;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.GeometryService.Buffer;
            }
        }

        public string SpatialReferenceString
        {
            get
            {
                return this.inSRString;
            }
        }

        public string InGeometryString
        {
            get
            {
                return this.inGeometryString;
            }
        }

        public esriGeometryType GeometryType
        {
            get
            {
                return geomType;
            }
        }


        public string DistanceString
        {
            get
            {
                return distanceString;
            }
        }

        public ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] OutGeometry
        {
            get
            {
                // Only sr and the geometries are checked. A missing or invalid distances list
                // reaches the proxy as null, and whatever the proxy does with it ends up in the
                // catch below.
                if ((outGeometry == null) && (inGeometry != null) && (sr != null))
                {
                    try
                    {
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            // After a failed call outGeometry is still null, so a later read calls
                            // the proxy again and adds the error again.
                            outGeometry = proxy.Buffer(sr, inGeometry, distances, unionDissolvedGeometries);
                        }
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException exc)
                    {
                        // Matching-ETag exceptions pass through unchanged.
                        throw exc;
                    }
                    catch
                    {
                        // Any other failure adds the buffer error and leaves OutGeometry null.
                        Errors.Add(GetString("Rest_BufferGeomError"));
                    }
                }
                return outGeometry;
            }
        }

        /// <summary>
        /// A repeated parameter calls its setter again and overwrites the earlier value, but errors
        /// from the earlier call remain in Errors.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (string.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (string.Compare(name, "geometries", true) == 0)
            {
                SetInGeometries(value);
            }
            else if (string.Compare(name, "distances", true) == 0)
            {
                SetDistances(value);
            }
            else if (string.Compare(name, "unionResults", true) == 0)
            {
                SetUnionResult(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        private void SetInGeometries(string value)
        {
            // Unlike sr and distances, the raw text is stored only when the value is non-empty.
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
            }
            else
            {
                inGeometryString = value;
                try
                {
                    // If parsing throws, inGeometry keeps its previous value, which is null on a
                    // first attempt, so no buffer is computed.
                    inGeometry = RestUtils.JsonToGeometries(value, out geomType);
                }
                catch (Exception exception)
                {
                    // The parser's own exception message is reported, not a localized parameter
                    // error.
                    Errors.Add(exception.Message);
                }
            }
        }

        private void SetSpatialReference(string value)
        {
            // Stored before validation, so even an empty or invalid value is echoed back as it was
            // sent.
            inSRString = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "sr"));
            }
            else
            {
                try
                {
                    int wkid;
                    // An integer is taken as a WKID, so "4326" goes to
                    // WKIDToSpatialReference(4326). Any other text is parsed as JSON, such as
                    // {"wkid":4326}.
                    if (int.TryParse(inSRString, out wkid))
                    {
                        sr = RestUtils.WKIDToSpatialReference(wkid);
                    }
                    else
                    {
                        sr = RestUtils.JsonStringToSpatialReference(inSRString);
                    }
                }
                catch
                {
                    // On failure sr keeps its previous value. On a first attempt that is null, so
                    // OutGeometry skips the proxy call.
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "sr"));
                }
            }
        }

        private void SetDistances(string value)
        {
            // Stored before validation, like the sr text.
            this.distanceString = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "distances"));
            }
            else
            {
                // A list containing commas is split on commas. Otherwise a null separator splits on
                // whitespace. For example "10 20  30" gives "10", "20", "", "30", and the empty entry
                // then fails to parse.
                string[] distStrs = (value.IndexOf(',') >= 0) ? value.Split(',') : value.Split(null);
                // Split always returns at least one item, so this branch cannot be reached for a
                // non-empty value.
                if ((distStrs == null) || (distStrs.Length == 0))
                {
                    distances = null;
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "distances"));
                }
                else
                {
                    int len = distStrs.Length;
                    // One slot per split item. For example, "5, 10" splits into "5" and " 10", and
                    // both parse, because TryParse allows surrounding whitespace, giving [5, 10].
                    distances = new double[len];
                    for (int i = 0; i < len; i++)
                    {
                        double d;
                        // The whole list is dropped at the first bad value, and only that value is
                        // named in the error.
                        if (!double.TryParse(distStrs[i], out d))
                        {
                            // Dropping the array means the proxy receives null distances rather
                            // than a partly filled list.
                            distances = null;
                            string msg = "Invalid distance value: " + distStrs[i];
                            Errors.Add(msg);
                            break;
                        }
                        else
                        {
                            distances[i] = d;
                        }
                    }
                }
            }
        }

        private void SetUnionResult(string value)
        {
            // Sending unionResults with an empty value is an error, while leaving it out entirely
            // is not.
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "unionResults"));
            }
            else
            {
                // Only "true" or "false", in any case, is accepted. If the parameter is never
                // sent, the default is false, which means no union.
                if (bool.TryParse(value, out unionDissolvedGeometries))
                {
                }
                else
                {
                    // On failure TryParse sets unionDissolvedGeometries to false, so an earlier
                    // valid value is lost.
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "unionResults"));
                }
            }
        }
    }
}
