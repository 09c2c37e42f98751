/// <summary>
/// Modules_Services_Wizard_ServiceCaching class.
/// </summary>
public partial class Modules_Services_Wizard_ServiceCaching : global::System.Web.UI.UserControl {
    
    /// <summary>
    /// btnCheckProjectionForWellKnownTilingScheme control.
    /// </summary>
    protected global::ESRI.ArcGIS.Manager.Framework.Controls.CallbackButton btnCheckProjectionForWellKnownTilingScheme;
    
    /// <summary>
    /// dataSourceDiscovery control.
    /// </summary>
    protected global::ArcGISDataSourceDiscovery dataSourceDiscovery;
    
    /// <summary>
    /// Label7 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label7;
    
    /// <summary>
    /// Label12 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label12;
    
    /// <summary>
    /// btnOk control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnOk;
    
    /// <summary>
    /// btnCancel control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnCancel;
    
    /// <summary>
    /// SuggestScalesPanel control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Panel SuggestScalesPanel;
    
    /// <summary>
    /// SuggestScalesPopupExtender control.
    /// </summary>
    protected global::AjaxControlToolkit.ModalPopupExtender SuggestScalesPopupExtender;
    
    /// <summary>
    /// Label9 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label9;
    
    /// <summary>
    /// Label5 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label5;
    
    /// <summary>
    /// lstTilingSchemeOptions control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList lstTilingSchemeOptions;
    
    /// <summary>
    /// btnTilingSchemeOk control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnTilingSchemeOk;
    
    /// <summary>
    /// btnTilingSchemeCancel control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnTilingSchemeCancel;
    
    /// <summary>
    /// tilingSchemeOptions control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Panel tilingSchemeOptions;
    
    /// <summary>
    /// TilingSchemeOptionsPopup control.
    /// </summary>
    protected global::AjaxControlToolkit.ModalPopupExtender TilingSchemeOptionsPopup;
    
    /// <summary>
    /// Label6 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label6;
    
    /// <summary>
    /// Label10 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label10;
    
    /// <summary>
    /// Label11 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label11;
    
    /// <summary>
    /// Label13 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label13;
    
    /// <summary>
    /// Label14 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label14;
    
    /// <summary>
    /// btnCachingAdvancedOptionsOk control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnCachingAdvancedOptionsOk;
    
    /// <summary>
    /// btnCachingAdvancedOptionsCancel control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnCachingAdvancedOptionsCancel;
    
    /// <summary>
    /// CachingAdvancedOptions control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Panel CachingAdvancedOptions;
    
    /// <summary>
    /// CachingAdvancedOptionsPopup control.
    /// </summary>
    protected global::AjaxControlToolkit.ModalPopupExtender CachingAdvancedOptionsPopup;
    
    /// <summary>
    /// btnLaunchTilingSchemeXmlDialog control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnLaunchTilingSchemeXmlDialog;
    
    /// <summary>
    /// TilingSchemeXmlFileDialog control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Panel TilingSchemeXmlFileDialog;
    
    /// <summary>
    /// shareBrowserModalExtender control.
    /// </summary>
    protected global::AjaxControlToolkit.ModalPopupExtender shareBrowserModalExtender;
    
    /// <summary>
    /// Label1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label1;
    
    /// <summary>
    /// Label51 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label51;
    
    /// <summary>
    /// lblUsingCacheFrom control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblUsingCacheFrom;
    
    /// <summary>
    /// Label15 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label15;
    
    /// <summary>
    /// btnLoadTilingScheme control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnLoadTilingScheme;
    
    /// <summary>
    /// btnLaunchTilingSchemeWindow control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnLaunchTilingSchemeWindow;
    
    /// <summary>
    /// Label54 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label54;
    
    /// <summary>
    /// Label55 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label55;
    
    /// <summary>
    /// Label56 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label56;
    
    /// <summary>
    /// Label53 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label53;
    
    /// <summary>
    /// btnAddScaleValue control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnAddScaleValue;
    
    /// <summary>
    /// btnDeleteScaleValue control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnDeleteScaleValue;
    
    /// <summary>
    /// btnSuggestScaleValues control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnSuggestScaleValues;
    
    /// <summary>
    /// btnShowSuggestPanel control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnShowSuggestPanel;
    
    /// <summary>
    /// Label57 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label57;
    
    /// <summary>
    /// Label2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label2;
    
    /// <summary>
    /// Label3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label3;
    
    /// <summary>
    /// Label58 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label58;
    
    /// <summary>
    /// Label59 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label59;
    
    /// <summary>
    /// Label60 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label60;
    
    /// <summary>
    /// Label61 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label61;
    
    /// <summary>
    /// Label62 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label62;
    
    /// <summary>
    /// Label63 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label63;
    
    /// <summary>
    /// Label64 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label64;
    
    /// <summary>
    /// Label65 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label65;
    
    /// <summary>
    /// Label66 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label66;
    
    /// <summary>
    /// btnAdvancedOptions control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnAdvancedOptions;
    
    /// <summary>
    /// btnAdvancedOptionsLaunchWindow control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button btnAdvancedOptionsLaunchWindow;
    
    /// <summary>
    /// Label67 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label67;
    
    /// <summary>
    /// Label68 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label68;
    
    /// <summary>
    /// lblWarningLocalCacheDir control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblWarningLocalCacheDir;
    
    /// <summary>
    /// Lable70 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Lable70;
    
    /// <summary>
    /// Label4 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label4;
}
