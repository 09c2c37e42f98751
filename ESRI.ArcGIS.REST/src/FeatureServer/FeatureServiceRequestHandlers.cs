/*
 * Renders the HTML page for an update-features operation and loads metadata for a feature service.
 * UpdateFeaturesHtmlFormatter shows a POST form until its handler can execute. Once it can, it
 * runs the request and writes the edit results through AddFeaturesHtmlFormatter.
 * FeatureServiceInfo does all of its server work in its constructor: it fetches layers and tables
 * through a DCOM proxy, builds a map of picture-symbol images, and reads the description, web
 * capabilities and image-output settings from the service configuration. After that, its members
 * only answer lookups from the stored state.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.FeatureServer
{
	/// <summary>
	/// Keeps the handler in a typed field as well as passing it to the base, so that
	/// update-specific members such as inDataObjectStr and updateResults can be reached.
	/// </summary>
	internal class UpdateFeaturesHtmlFormatter : FeatureLayerHtmlFormatter
	{
		private UpdateFeaturesRequestHandler handler;

		public UpdateFeaturesHtmlFormatter(UpdateFeaturesRequestHandler handler)
			: base(handler)
		{
			this.handler = handler;
		}

		protected override string Title
		{
			get
			{
				// Looks up the name by TableID, searching layers first and then tables.
				string dataObjectTableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
				return string.Format(GetString("Rest_UpdateFeaturesTitle"), dataObjectTableName);
			}
		}

		protected override string Header
		{
			get
			{
				string dataObjectTableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
				return string.Format(GetString("Rest_UpdateFeaturesHeader"), dataObjectTableName);
			}
		}

		/// <summary>
		/// CanExecute decides whether the edits run now or the empty form is shown.
		/// </summary>
		protected override void WriteBody()
		{
			if (handler.CanExecute())
				WriteResults();
			else
				WriteForm();
		}

		private void WriteForm()
		{
			WriteLine("<i>");
			WriteLine(GetString("Rest_POSTOnly_Operation"));
			WriteLine("</i>");

			WriteBreakingLine();
			WriteBreakingLine();
			WriteBreakingLine();

			WriteLine("<form method='post'>");
			WriteLine("<table>");
			WriteLine("<tr><td>");

			WriteLine("<table style='border:1px solid #000000;' width='100%'>");

			WriteLine("<tr valign='top'>");
			WriteLine("<td>" + GetString("Rest_FeaturesLabel") + "</td>");
			// Writes the submitted features text back HTML-encoded, so a re-shown form keeps the
			// input and any markup in it appears as text.
			WriteLine("<td><textarea name='features' rows='10' cols='50'>" + HttpUtility.HtmlEncode(handler.inDataObjectStr) + "</textarea></td>");
			WriteLine("</tr>");

			string selectedFormat = handler.Format;

			WriteLine("<tr>");
			WriteLine("<td>");
			WriteLabelLoc("Rest_Format");
			WriteLine("</td>");
			WriteLine("<td>");
			WriteLine(string.Format("<select name=\"{0}\">", "f"));
			WriteLine("<option value='html'"
				+ WriteSelected("html", selectedFormat) + ">" + GetString("Rest_HTML") + "</option>");
			// This option is marked selected when the current format is "json", though its value
			// is "pjson".
			WriteLine("<option value='pjson'"
				+ WriteSelected("json", selectedFormat) + ">" + GetString("Rest_JSON") + "</option>");
			WriteLine("</select>");
			WriteLine("</td>");
			WriteLine("</tr>");

			WriteLine("<tr><td colspan='2' align='left'><input type='submit' value='"
				+ GetString("Rest_UpdateFeatures") + "' /></td></tr>");
			WriteLine("</table>");

			WriteLine("</form>");
		}

		private void WriteResults()
		{
			// Executes before the check below so that updateResults and Errors describe this
			// request; on null results or any error, nothing further is written.
			handler.ExecuteRequest();

			if (handler.updateResults == null || handler.Errors.Count > 0)
				return;

			WriteLine(GetString("Rest_UpdateResultsLabel"));

			WriteBreakingLine();
			WriteBreakingLine();

			// Cuts RawUrl at its last slash, so ".../FeatureServer/0/updateFeatures" becomes
			// ".../FeatureServer/0", then encodes it for the shared results writer.
			string folderUrl = HttpUtility.HtmlEncode(handler.RawUrl.Substring(0, handler.RawUrl.LastIndexOf('/')));
			AddFeaturesHtmlFormatter.WriteEditResults(this, handler.updateResults, folderUrl);
		}
	}

	/// <summary>
	/// All fields are set in the constructor, and the public members afterwards only read them.
	/// </summary>
	internal class FeatureServiceInfo
	{
		private DataObjectTable[] tables;
		private GraphicFeatureLayer[] layers;
		private string description;
		/// <summary>
		/// capabilities holds each trimmed, non-empty entry, and capabilitiesStr joins the same
		/// entries with commas; capabilitiesStr stays null when there are none.
		/// </summary>
		private List<string> capabilities;
		private string capabilitiesStr;
		private bool allowKML;
		private bool mimeOnly;

		// Map of service picture symbol hash keys to image data for the symbols
		Dictionary<string, byte[]> symbolImageMap;

		public FeatureServiceInfo(string host, string serviceName, ESRI.ArcGIS.ADF.Identity identity, string userInfo)
		{
			capabilities = new List<string>();
			symbolImageMap = new Dictionary<string, byte[]>();

			// The proxy is disposed once layers and tables are fetched; the symbol map is then
			// built from the layers already in hand, and the connection is disposed when the
			// constructor ends.
			using (AGSServerConnection connection = new AGSServerConnection(host, identity, userInfo, true, true))
			{
				IServerContext serverContext = connection.ServerObjectManager.CreateServerContext(serviceName, "MapServer");
				using (FeatureServerProxy proxy = new FeatureServerDcomProxy(serverContext, true))
				{
					ServerSymbolOutputOptions options = new ServerSymbolOutputOptions();
					// Asks for picture symbols by reference; CreatePictureSymbolsMap then collects
					// their image data keyed by hash.
					options.PictureOutputTypeSpecified = true;
					options.PictureOutputType = esriServerPictureOutputType.esriServerPictureReference;

					layers = proxy.GetLayers(options);
					tables = proxy.GetTables(options, true);
				}

				CreatePictureSymbolsMap(layers);

				// Any failure in this block is swallowed: description can stay null, capabilities
				// can be partly filled and mimeOnly stays false, while allowKML is still computed
				// below.
				try
				{
					IServerObjectConfigurationInfo2 configurationInfo = (IServerObjectConfigurationInfo2)connection.ServerObjectManager.GetConfigurationInfo(serviceName, "MapServer");

					description = configurationInfo.Description;

					ESRI.ArcGIS.esriSystem.IPropertySet extensionProperties = configurationInfo.get_ExtensionInfo("FeatureServer");
					string capabilitiesValue = extensionProperties.GetProperty("WebCapabilities") as string;
					if (!string.IsNullOrEmpty(capabilitiesValue))
					{
						// For example, " Query, ,Editing " gives capabilities [Query, Editing] and
						// capabilitiesStr "Query,Editing".
						string[] caps = capabilitiesValue.Split(',');
						foreach (string cap in caps)
						{
							string trim = cap.Trim();
							if (string.IsNullOrEmpty(trim))
								continue;

							capabilities.Add(trim);

							if (!string.IsNullOrEmpty(capabilitiesStr))
								capabilitiesStr += ",";
							capabilitiesStr += trim;
						}
					}

					IServerObjectConfiguration serverObjectConfiguration = connection.ServerObjectAdmin.GetConfiguration(serviceName, "MapServer");
					string outputDir = null;
					try
					{
						outputDir = serverObjectConfiguration.Properties.GetProperty("OutputDir") as string;
					}
					catch { }

					// mimeOnly is checked only when no OutputDir is set, and the comparison
					// ignores case, so "mime" also counts; an exception leaves it false.
					if (string.IsNullOrEmpty(outputDir))
					{
						try
						{
							string supportedImageReturnTypes = serverObjectConfiguration.Properties.GetProperty("SupportedImageReturnTypes") as string;
							mimeOnly = (0 == string.Compare(supportedImageReturnTypes, "MIME", true));
						}
						catch { }
					}
				}
				catch
				{
				}

				allowKML = RestUtils.IsAnonymousTokenAccessAllowed(connection);
			}
		}

		public bool MimeOnly
		{
			get { return mimeOnly; }
		}

		public bool AllowKML
		{
			get { return allowKML; }
		}

		public string Description
		{
			get { return description; }
		}

		public GraphicFeatureLayer[] GraphicFeatureLayers
		{
			get { return layers; }
		}

		public DataObjectTable[] DataObjectTables
		{
			get { return tables; }
		}
		
		/// <summary>
		/// Returns the first layer, then the first table, whose ID matches; it returns null when
		/// nothing matches or both arrays are null. Layers are cast to DataObjectTable to read
		/// their ID.
		/// </summary>
		internal DataObjectTable GetDataObjectTable(int ID)
		{
			if (layers == null && tables == null)
				return null;

			GraphicFeatureLayer fLayer = null;
			int layerCount = (layers == null) ? 0 : layers.GetLength(0);
			for (int i = 0; i < layerCount; i++)
			{
				fLayer = layers[i];
				if (((DataObjectTable)fLayer).ID == ID)
					return fLayer;
			}

			DataObjectTable fTable = null;
			int tableCount = (tables == null) ? 0 : tables.GetLength(0);
			for (int i = 0; i < tableCount; i++)
			{
				fTable = tables[i];
				if (fTable.ID == ID)
					return fTable;
			}

			return null;
		}

		public List<string> Capabilities
		{
			get { return capabilities; }
		}

		public string CapabilitiesString
		{
			get { return capabilitiesStr; }
		}

		public bool HasCapability(string capability)
		{
			// Matches the trimmed entries exactly and case-sensitively, so "editing" does not
			// match "Editing".
			return capabilities.Contains(capability);
		}

		public bool CanEdit
		{
			get { return capabilities.Contains("Editing"); }
		}

		public bool CanQuery
		{
			get { return capabilities.Contains("Query"); }
		}

		#region Picture symbols map

		/// <summary>
		/// Creates a map of unique picture symbols hash keys to image data from 
		/// the specified feature layers
		/// </summary>
		/// <param name="layers">feature layers to parse for symbols</param>
		private void CreatePictureSymbolsMap(GraphicFeatureLayer[] layers)
		{
			// Skips layers that have no drawing description or renderer; RestUtils adds entries to
			// the shared map passed by ref.
			if (layers == null)
				return;

			foreach (GraphicFeatureLayer layer in layers)
			{
				FeatureLayerDrawingDescription drawDescr = layer.LayerDrawingDescription;
				if (drawDescr == null || drawDescr.FeatureRenderer == null)
					continue;

				RestUtils.CreatePictureSymbolsMap(ref symbolImageMap, drawDescr.FeatureRenderer);
			}
		}

		/// <summary>
		/// Gets the image data for the picture symbol identified by the specified hash
		/// </summary>
		/// <param name="hash">hash key of the symbol</param>
		/// <returns>image data for the symbol</returns>
		public byte[] GetSymbolImageData(string hash)
		{
			// An unknown hash gives null rather than an exception.
			if (symbolImageMap.ContainsKey(hash))
				return symbolImageMap[hash];
			return null;
		}

		#endregion
	}
}
