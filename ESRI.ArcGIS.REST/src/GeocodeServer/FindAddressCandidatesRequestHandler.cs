/*
 * Parses find-address-candidates request parameters and runs the geocode lookup in one of two
 * ways. ProcessQueryParameter routes each parameter to the outFields text, the output spatial
 * reference, or the address values. Address values are matched against the service's separate or
 * single-line address fields. For HTML, Results lazily calls GetAddressCandidates, which sends the
 * address values and output reference through the proxy and then resolves outFields into local
 * column indices. For JSON, QueryResult("json") calls FindAddressCandidates2 with the field list
 * and caches the server-formatted result. GetFormatter picks the formatter from Format.
 */
namespace ESRI.ArcGIS.REST.GeocodeServer
{
    #region Using Directives

    using System;
    using System.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using ESRI.ArcGIS.Geometry;
    
    #endregion

    internal class FindAddressCandidatesRequestHandler : GeocodeServerRequestHandler
    {
        /// <summary>
        /// Cache behind Results; it stays null until the first read, and stays null again if the
        /// lookup returned null.
        /// </summary>
        private RecordSet results;

        private string inReturnFields;
        private SpatialReference outSR;
        /// <summary>
        /// Raw outSR text, kept so the HTML form can redisplay exactly what was submitted.
        /// </summary>
        internal string outSRString;
        /// <summary>
        /// NameValueCollection matches keys without regard to case, and Add on an existing key
        /// appends, so a repeated parameter reads back as "a,b".
        /// </summary>
        private NameValueCollection addressFieldValues = new NameValueCollection();
        /// <summary>
        /// Filled only by GetAddressCandidates, so it is empty until Results has been read.
        /// </summary>
        private List<int> returnFieldIndices = new List<int>();

        /// <summary>
        /// Cached JSON result; once set, later calls return it whatever format is passed.
        /// </summary>
        private QueryResult queryResult;

        public FindAddressCandidatesRequestHandler(HttpContext context, string folder, string geocodeServiceName)
            : base(context, folder, geocodeServiceName)
        {
            // The unsupported error is added only if the base constructor reported nothing, so a
            // failed service lookup is not followed by a second, misleading message.
            if (Errors.Count == 0 && !GeocodeServiceInfo.SupportsGeocodeCapability)
            {
                Errors.Add(GetString("Rest_FindAddressNotSupported"));
            }
        }

        #region Public Members

        /// <summary>
        /// Returns "" instead of null so callers can HTML-encode it and test IsNullOrEmpty
        /// directly.
        /// </summary>
        public string GetAddressFieldValue(string fieldName)
        {
            string value = addressFieldValues[fieldName];
            if (value != null) return value;
            return "";
        }

        /// <summary>
        /// Falls back to the geocoder's own spatial reference when no outSR was parsed.
        /// </summary>
        public SpatialReference OutSR
        {
            get
            {
                if(outSR != null) return outSR;
                return GeocoderSpatialReference;
            }
        }

        /// <summary>
        /// Lazy: the first read makes the remote call; a null result is not cached, so a later read
        /// tries again.
        /// </summary>
        public RecordSet Results
        {
            get
            {
                if(results == null)
                {
                    results = GetAddressCandidates();
                }
                return results;
            }
        }
        public NameValueCollection AddressFieldValues
        {
            get
            {
                return addressFieldValues;
            }
        }

        public string InReturnFields
        {
            get
            {
                return inReturnFields;
            }
            
        }
        public List<int> ReturnFieldIndices
        {
            get
            {
                return returnFieldIndices;
            }
        }
        
        public RecordSet GetAddressCandidates()
        {
            PropertySet addressFields = new PropertySet();
            // With no address values, PropertyArray is left unset and the empty property set is
            // still sent.
            if (addressFieldValues.Count > 0)
            {
                PropertySetProperty p = new PropertySetProperty();

                int i = 0;

                // Sized by Count, the number of distinct keys, which matches what Keys enumerates,
                // so i stays in bounds.
                addressFields.PropertyArray = new PropertySetProperty[addressFieldValues.Count];

                foreach (string name in addressFieldValues.Keys)
                {
                    p = new PropertySetProperty();
                    p.Key = name;
                    p.Value = addressFieldValues[name];
                    addressFields.PropertyArray[i++] = p;
                }
            }
            // Only OutputSpatialReference is passed to the server here; column selection from
            // outFields is applied locally after the call.
            PropertySet outFields = new PropertySet();

            List<PropertySetProperty> list = new List<PropertySetProperty>();
            PropertySetProperty a = new PropertySetProperty();
            a.Key = "OutputSpatialReference";
            a.Value = this.OutSR;
            list.Add(a);

            outFields.PropertyArray = list.ToArray();
      
            // The using block disposes the proxy on every exit, including the return inside it and
            // exceptions.
            using (GeocodeServerProxy proxy = GetProxy())
            {
                RecordSet recordSet = proxy.FindAddressCandidates(addressFields, outFields);

                if (!String.IsNullOrEmpty(InReturnFields))
                {
                    Fields fldColl = recordSet.Fields;
                    Field[] fields = fldColl.FieldArray;
                    // An exact "*" selects every non-geometry column in field order; for fields
                    // [Shape, Score, Match_addr], the indices are 1 and 2.
                    if (inReturnFields.CompareTo("*") == 0)
                    {
                        for (int i = 0; i < fields.LongLength; i++)
                        {
                            if (fields[i].Type != esriFieldType.esriFieldTypeGeometry)
                            {
                                returnFieldIndices.Add(i);
                            }
                        }
                    }
                    else
                    {
                        // Spaces are stripped before splitting, so "Score, Match_addr" becomes two
                        // names. Unknown names return -1 and are skipped, repeats are kept once,
                        // geometry is excluded, and the request's order is kept.
                        string[] fieldNames = InReturnFields.Replace(" ", "").Split(',');
                        foreach (string fname in fieldNames)
                        {
                            int idx = RestUtils.GetFieldIndex(fldColl, fname);
                            if (idx >= 0 && !returnFieldIndices.Contains(idx))
                            {
                                if (fields[idx].Type != esriFieldType.esriFieldTypeGeometry)
                                    returnFieldIndices.Add(idx);
                            }
                        }
                    }
                }

                return recordSet;
            }
        }
        #endregion

        #region Protected Members

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    // Any format not listed falls to the default branch, which still renders HTML
                    // but carries an invalid-format exception.
                    return new FindAddressCandidatesHtmlFormatter(this);
                case "json":
                    return new FindAddressCandidatesJsonFormatter(this);
                case "kmz":
                    // The KMZ name is the service name with spaces and slashes replaced; for
                    // example, "Folder/My Locator" becomes "Folder_My_Locator".
                    return new FindAddressCandidatesKmzFormatter(this, GeocodeServiceName.Replace(' ', '_').Replace('/', '_'));
                default:
                    return new FindAddressCandidatesHtmlFormatter(this){RestException = RequestHandlerUtils.GetInvalidFormatException()};
            }
        }

        #endregion

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.GeocodeService.FindAddressCandidates;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // outFields and outSR are matched ignoring case, and they take priority over
            // address-field matching.
            if (String.Compare(name, "outFields", true) == 0)
            {
                inReturnFields = value;
            }
            else if (String.Compare(name, "outSR", true) == 0)
            {
                // Both forms are kept: the text is for redisplay, and the parsed value feeds
                // OutSR.
                outSRString = value;
                outSR = RequestHandlerUtils.GetSpatialReference("outSR", value, this, false);
            }
            else
            {
                // Without service info, no parameter can be taken as an address field and all of
                // them reach the base class.
                string fieldName = Info == null ? null : MapParameterToFieldName(name);

                if (fieldName != null)
                {
                    // Separate address fields are stored even when their value is empty.
                    addressFieldValues.Add(fieldName, value);
                }
                else if (Info != null && Info.SingleLineAddressField != null &&
                    Info.SingleLineAddressField.Name.ToLower() == name &&
                    !String.IsNullOrEmpty(value))
                {
                    // A single-line value is stored only when non-empty; an empty one falls
                    // through to the base class.
                    addressFieldValues.Add(Info.SingleLineAddressField.Name, value);
                }
                else
                {
                    base.ProcessQueryParameter(name, value);
                }
            }
        }

        /// <summary>
        /// Returns the field's own spelling when the parameter name equals the lower-cased field
        /// name, or null when nothing matches.
        /// </summary>
        private string MapParameterToFieldName(string name)
        {
            if (Info.AddressFields.FieldArray != null)
            {
                foreach (Field field in Info.AddressFields.FieldArray)
                {
                    if (field.Name.ToLower() == name)
                    {
                        return field.Name;
                    }
                }
            }
            return null;
        }

        public override ResponseCacheMode ResponseCacheMode
        {
          get 
          {
              // KMZ responses use no caching; all other formats are cached as dynamic.
              if (Format == "kmz")
              {
                  return ResponseCacheMode.NONE;
              }
              return ResponseCacheMode.DYNAMIC;
          }
        }

        /// <summary>
        /// Only "json" triggers a request; any other format leaves the cache null and returns null.
        /// </summary>
        internal QueryResult QueryResult(string fmt)
        {
            if (queryResult == null)
            {
                switch (fmt)
                {
                    case "json":
                        queryResult = GetJson();
                        break;
                }
            }

            return queryResult;
        }

        private QueryResult GetJson()
        {
            QueryResult r = null;

            PropertySet addressFields = new PropertySet();
            if (addressFieldValues.Count > 0)
            {
                PropertySetProperty p = new PropertySetProperty();

                int i = 0;

                addressFields.PropertyArray = new PropertySetProperty[addressFieldValues.Count];

                foreach (string name in addressFieldValues.Keys)
                {
                    p = new PropertySetProperty();
                    p.Key = name;
                    p.Value = addressFieldValues[name];
                    addressFields.PropertyArray[i++] = p;
                }
            }
            PropertySet outFields = new PropertySet();

            List<PropertySetProperty> list = new List<PropertySetProperty>();
            PropertySetProperty a = new PropertySetProperty();
            a.Key = "OutputSpatialReference";
            a.Value = this.OutSR;
            list.Add(a);

            outFields.PropertyArray = list.ToArray();
      
            // Unlike GetAddressCandidates, the cleaned field list goes to the server, which
            // selects the columns itself.
            string resultFields = "";
            if (!String.IsNullOrEmpty(InReturnFields)) resultFields = InReturnFields.Replace(" ", "");

            GeocodeServerProxy proxy = null;
            try
            {
                proxy = GetProxy();
                QueryResultOptions queryResultFormat = new QueryResultOptions();
                queryResultFormat.Format = esriQueryResultFormat.esriQueryResultJsonAsMime;
                r = proxy.FindAddressCandidates2(addressFields, outFields, resultFields, queryResultFormat);
            }
            catch (MatchingETagException matchetagEx)
            {
                // Passed on unchanged, so it is not turned into the generic 500 error below.
                throw matchetagEx;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and rethrown as a RestException with status 500.
                String exceptionMessage = GetString("Rest_UnableToPerformQuery");
                Logger.Error(exceptionMessage, ex);
                throw new RestException(exceptionMessage, ex, System.Net.HttpStatusCode.InternalServerError);
            }
            finally
            {
                // proxy is still null if GetProxy itself threw, hence the check before disposing.
                if (proxy != null)
                    proxy.Dispose();
            }

            return r;
        }

    }
}
