/// <summary>
/// Services_UserControls_ServicePooling class.
/// </summary>
/// <remarks>
/// Auto-generated class.
/// </remarks>
public partial class Services_UserControls_ServicePooling : global::System.Web.UI.UserControl {
    
    /// <summary>
    /// Label6 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Label Label6;
    
    /// <summary>
    /// Label7 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label7;
    
    /// <summary>
    /// Label1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label1;
    
    /// <summary>
    /// Label2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label2;
    
    /// <summary>
    /// Label8 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label8;
    
    /// <summary>
    /// Label9 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label9;
    
    /// <summary>
    /// Label10 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label10;
    
    /// <summary>
    /// Label11 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label11;
    
    /// <summary>
    /// Label12 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label12;
    
    /// <summary>
    /// Label13 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label13;
    
    /// <summary>
    /// Label14 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label14;
    
    /// <summary>
    /// Label15 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label15;
    
    /// <summary>
    /// Label16 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label16;
}
