/// <summary>
/// Services_UserControls_ServiceParameters class.
/// </summary>
public partial class Services_UserControls_ServiceParameters : global::System.Web.UI.UserControl {
    
    /// <summary>
    /// Label39 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label39;
    
    /// <summary>
    /// Label1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label1;
    
    /// <summary>
    /// Label2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label2;
    
    /// <summary>
    /// lblResourceTip control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblResourceTip;
    
    /// <summary>
    /// Label40 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label40;
    
    /// <summary>
    /// btnChangeDataFrame control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnChangeDataFrame;
    
    /// <summary>
    /// Label41 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label41;
    
    /// <summary>
    /// Label42 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label42;
    
    /// <summary>
    /// Label43 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label43;
    
    /// <summary>
    /// Label45 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label45;
    
    /// <summary>
    /// Label46 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label46;
    
    /// <summary>
    /// lblOutputDirecotry control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblOutputDirecotry;
    
    /// <summary>
    /// Label47 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label47;
    
    /// <summary>
    /// Label48 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label48;
    
    /// <summary>
    /// blbCacheDir control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label blbCacheDir;
    
    /// <summary>
    /// Label44 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label44;
    
    /// <summary>
    /// Label3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label3;
    
    /// <summary>
    /// Label4 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label4;
    
    /// <summary>
    /// lblMaxImgSize control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblMaxImgSize;
    
    /// <summary>
    /// lblMaxImgSizeRows control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblMaxImgSizeRows;
    
    /// <summary>
    /// lblMaxImgSizeCols control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblMaxImgSizeCols;
    
    /// <summary>
    /// lblMaxRasters control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblMaxRasters;
    
    /// <summary>
    /// Label5 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label5;
    
    /// <summary>
    /// lblAllowedCompression control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblAllowedCompression;
    
    /// <summary>
    /// lblDefaultCompressionQuality control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblDefaultCompressionQuality;
    
    /// <summary>
    /// lblAllowedMosaicMethods control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblAllowedMosaicMethods;
    
    /// <summary>
    /// lblMaxRecordsPerRequest control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblMaxRecordsPerRequest;
    
    /// <summary>
    /// lblRasterMetadataLevel control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblRasterMetadataLevel;
    
    /// <summary>
    /// lblAllowedFields control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblAllowedFields;
    
    /// <summary>
    /// lblMaxItems control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblMaxItems;
    
    /// <summary>
    /// lblDirectories control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblDirectories;
    
    /// <summary>
    /// lblVirtualDirectory control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblVirtualDirectory;
    
    /// <summary>
    /// lblOpDirectory control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblOpDirectory;
    
    /// <summary>
    /// lblOpVirtualDirectory control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblOpVirtualDirectory;
    
    /// <summary>
    /// lblSupportedImgType control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblSupportedImgType;
    
    /// <summary>
    /// SearchServiceParameters control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::Modules_Services_Wizard_ParametersTabControls_SearchServiceParameters SearchServiceParameters;
    
    /// <summary>
    /// btnAllowedList control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnAllowedList;
    
    /// <summary>
    /// lblALHeader control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblALHeader;
    
    /// <summary>
    /// lblDefMethod control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblDefMethod;
    
    /// <summary>
    /// litEmpty control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Literal litEmpty;
    
    /// <summary>
    /// allowedListPanel control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Panel allowedListPanel;
    
    /// <summary>
    /// allowedListModalPopup control.
    /// </summary>
    protected global::AjaxControlToolkit.ModalPopupExtender allowedListModalPopup;
}
