/// <summary>
/// Services_UserControls_ServiceCapabilities class.
/// </summary>
/// <remarks>
/// Auto-generated class.
/// </remarks>
public partial class Services_UserControls_ServiceCapabilities : global::System.Web.UI.UserControl {
    
    /// <summary>
    /// Label38 control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label Label38;
    
    /// <summary>
    /// lblUrl control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblUrl;
    
    /// <summary>
    /// lblOperationsAllowed control.
    /// </summary>
    protected global::System.Web.UI.WebControls.Label lblOperationsAllowed;
}
