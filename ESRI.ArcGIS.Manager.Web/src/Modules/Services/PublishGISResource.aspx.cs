using ESRI.ArcGIS.Manager.ServerManager;

//------------------------------------------------------------------------------
// The publish GIS resource web form hosts the wizard through which the user
// publishes a resource to the server.
//------------------------------------------------------------------------------

public class Services_PublishGISResource : ESRI.ArcGIS.Manager.ServerManager.ManagerWebPage, System.Web.SessionState.IRequiresSessionState
{
    protected System.Web.UI.HtmlControls.HtmlHead Head1;
    protected System.Web.UI.ScriptManager ScriptManager;
    /// <summary>
    /// The wizard control holds the publishing steps.
    /// </summary>
    protected Modules_Services_Wizard_PublishGISResource PublishWizard;
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    //------------------------------------------------------------------------------
    // Properties
    //------------------------------------------------------------------------------

    // Get the profile of the current request.
    protected new System.Web.Profile.DefaultProfile Profile
    {
        // The cast succeeds only when the profile of the request is a DefaultProfile; another
        // profile type raises InvalidCastException on every read.
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    // Get the application instance of the current request.
    protected new ASP.global_asax ApplicationInstance
    {
        // The new modifier hides the base property with a typed one; the cast throws if the
        // application instance is not the compiled global_asax type.
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }
}
