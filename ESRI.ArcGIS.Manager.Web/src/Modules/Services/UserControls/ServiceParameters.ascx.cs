/*
 * On the first request, reads mosaic definition properties of the image service held in session
 * and passes them to client script as ServiceParameters assignments, together with localized
 * labels and the allowed-list popup's client ID. OnLoad gets parallel name and value arrays from
 * the layer info provider, unless the source is an .iscdef file, and finds each wanted property
 * through GetIndex. All values are escaped, formatted into one script block and registered on the
 * page, and postbacks skip the whole step.
 */
using System;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Manager.ServerManager;
using Resources;

public partial class Services_UserControls_ServiceParameters : System.Web.UI.UserControl
{
    /// <summary>
    /// Hands the designer-declared data frame button to the host, which can attach handlers to it.
    /// </summary>
    public Button ChangeDataFrameButton
    {
        get { return btnChangeDataFrame; }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // Client values are built only on the first request; postbacks return right after the base
        // load.
        if (IsPostBack)
            return;

        // Each value starts empty, so services without mosaic properties still yield a complete
        // script with empty entries.
        string resamplingValues = string.Empty;
        string allowedFields = string.Empty;
        string allowedMosaicMethods = string.Empty;
        string allowedCompressions = string.Empty;
        string itemMetadataLevels = string.Empty;
        string maxMosaicImageCount = string.Empty;
        string maxDownloadImageCount = string.Empty;
        string maxRecordCount = string.Empty;
        string defaultCompressionQuality = string.Empty;
        string imageType = string.Empty;
        object propertyNames = null;
        object propertyValues = null;

        // Reads the service being edited from a session key shared with the rest of the wizard.
        IServiceInfo service = Session["ServiceWizardCurrentService"] as IServiceInfo;
        if (service.TypeName == "ImageServer")
        {
            string source = service.Source;
            if (!string.IsNullOrEmpty(source))
            {
                // This is a case-insensitive substring test, so a source such as C:\data\a.ISCDEF
                // skips the provider and only sets imageType, which leaves the property strings
                // empty.
                if (source.IndexOf(".iscdef", StringComparison.InvariantCultureIgnoreCase) == -1)
                {
                    ILayerInfoProvider layerInfoProvider = ServerManagerFactory.GetLayerInfoProvider();
                    // The provider fills parallel arrays where names[i] labels values[i], and it
                    // also sets the image type.
                    layerInfoProvider.GetMosaicDefinitionProperties(source, out propertyNames, out propertyValues, out imageType);
                }
                else
                {
                    imageType = ".iscdef";
                }
            }
        }

        if (propertyNames != null && propertyValues != null)
        {
            object[] values = (object[])propertyValues;
            object[] names = (object[])propertyNames;
            // Each property is found by name rather than by position, so the provider may return
            // them in any order.
            allowedFields = values[GetIndex("AllowedFields", names)].ToString();
            allowedMosaicMethods = values[GetIndex("AllowedMosaicMethods", names)].ToString();
            allowedCompressions = values[GetIndex("AllowedCompressions", names)].ToString();
            itemMetadataLevels = values[GetIndex("AvailableItemMetadataLevels", names)].ToString();
            maxMosaicImageCount = values[GetIndex("MaxMosaicImageCount", names)].ToString();
            maxDownloadImageCount = values[GetIndex("MaxDownloadImageCount", names)].ToString();
            maxRecordCount = values[GetIndex("MaxRecordCount", names)].ToString();
            defaultCompressionQuality = values[GetIndex("DefaultCompressionQuality", names)].ToString();
        }

        resamplingValues = string.Concat(
            ManagerResources.ResamplingNearestNeighbour, ",",
            ManagerResources.ResamplingBilinearInterpolation, ",",
            ManagerResources.ResamplingCubicConvolution, ",",
            ManagerResources.ResamplingMajority);

        // Placeholder order must match scriptValues. Values are escaped and put inside single
        // quotes.
        string scriptFormat =
            "ServiceParameters.AllowedListModalPopupId = '{0}';\r\n" +
            "ServiceParameters.LblCompressionListHeader = '{1}';\r\n" +
            "ServiceParameters.LblMosaicListHeader = '{2}';\r\n" +
            "ServiceParameters.LblFieldsListHeader = '{3}';\r\n" +
            "ServiceParameters.CompressionMethods = '{4}';\r\n" +
            "ServiceParameters.MosaicMethods = '{5}';\r\n" +
            "ServiceParameters.VisibleFields = '{6}';\r\n" +
            "ServiceParameters.ItemMetadataLevels = '{7}';\r\n" +
            "ServiceParameters.ImageType = '{8}';\r\n" +
            "ServiceParameters.ResamplingValues = '{9}';\r\n" +
            "ServiceParameters.MaxMosaicImageCount = '{10}';\r\n" +
            "ServiceParameters.MaxDownloadImageCount = '{11}';\r\n" +
            "ServiceParameters.MaxRecordCount = '{12}';\r\n" +
            "ServiceParameters.DefaultCompressionQuality = '{13}';";

        // There are fourteen entries, one per placeholder from {0} to {13}.
        object[] scriptValues = new object[]
        {
            allowedListModalPopup.ClientID,
            ManagerResources.LblCompressionMethods,
            ManagerResources.LblAllowedMosaic,
            ManagerResources.LblAllowedFieldsTransmission,
            allowedCompressions,
            allowedMosaicMethods,
            allowedFields,
            itemMetadataLevels,
            imageType,
            resamplingValues,
            maxMosaicImageCount,
            maxDownloadImageCount,
            maxRecordCount,
            defaultCompressionQuality
        };

        // Convert.ToString turns a null entry into an empty string before escaping, and each
        // element is replaced in place.
        for (int i = 0; i < scriptValues.Length; i++)
            scriptValues[i] = ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(Convert.ToString(scriptValues[i]));

        string script = string.Format(scriptFormat, scriptValues);
        // A second registration with the same type and the key clientID on one page is ignored,
        // and true wraps the text in script tags.
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "clientID", script, true);
    }

    /// <summary>
    /// Performs a linear, case-sensitive ordinal search of the names' ToString values and returns
    /// the first match. For example, with names {MaxRecordCount, AllowedFields}, looking up
    /// AllowedFields gives 1, and a name with no match gives -1.
    /// </summary>
    private int GetIndex(string name, object[] nameArray)
    {
        for (int index = 0; index < nameArray.Length; index++)
        {
            if (name == nameArray[index].ToString())
                return index;
        }
        return -1;
    }
}
