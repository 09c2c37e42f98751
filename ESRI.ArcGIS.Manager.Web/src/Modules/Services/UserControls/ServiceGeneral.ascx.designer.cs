/// <summary>
/// Services_UserControls_ServiceGeneral class.
/// </summary>
/// <remarks>
/// Auto-generated class.
/// </remarks>
public partial class Services_UserControls_ServiceGeneral : global::System.Web.UI.UserControl {
    
    /// <summary>
    /// ServiceGeneralLabel control.
    /// </summary>
    /// <remarks>
    /// Auto-generated field.
    /// To modify move field declaration from designer file to code-behind file.
    /// </remarks>
    protected global::System.Web.UI.WebControls.Label ServiceGeneralLabel;
    
    /// <summary>
    /// Label2 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label2;
    
    /// <summary>
    /// Label3 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label3;
    
    /// <summary>
    /// ddlServiceType control.
    /// </summary>
    protected global::System.Web.UI.WebControls.DropDownList ddlServiceType;
    
    /// <summary>
    /// Label4 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label4;
}
