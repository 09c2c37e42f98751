/// <summary>
/// Services_UserControls_ServiceProcesses class.
/// </summary>
/// <remarks>
/// Auto-generated class.
/// </remarks>
public partial class Services_UserControls_ServiceProcesses : global::System.Web.UI.UserControl {
    
    /// <summary>
    /// Label17 control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Label Label17;
    
    /// <summary>
    /// Label18 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label18;
    
    /// <summary>
    /// Label1 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label1;
    
    /// <summary>
    /// Label19 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label19;
    
    /// <summary>
    /// Label20 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label20;
    
    /// <summary>
    /// Label21 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label21;
    
    /// <summary>
    /// Label22 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label22;
    
    /// <summary>
    /// Label23 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label23;
    
    /// <summary>
    /// lblCheck control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblCheck;
    
    /// <summary>
    /// Label25 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label25;
    
    /// <summary>
    /// Label26 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label26;
}
