/*
 * Code-behind for a user control that shows and edits token settings: whether tokens are required,
 * the short and long token lifetimes, and the shared token key. Page_Load reads the current
 * settings from configuration on the first full request, and Page_PreRender sends the client IDs
 * of the controls to client script. The buttons post callbacks, and their handlers save settings,
 * switch tokens on or off, or render fresh dialog controls back into panels. Every configuration
 * read or write runs between WindowsVistaImpersonation.Impersonate and UndoImpersonation, with the
 * undo in a finally block.
 */
using System;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;
using System.IO;
using System.Configuration;
using System.Security;

/* ================================================================================ *
 |  
 |     This control manages the token settings: enabling tokens, the short and 
 |     long token lifetimes and the shared token key.
 |  
 * ================================================================================ */

public partial class Modules_Security_UserControls_TokenSettings : System.Web.UI.UserControl
{
    #region Properties

    /// <summary>
    /// Hides the base Profile with a typed view of Context.Profile; the cast throws
    /// InvalidCastException if the profile is not a DefaultProfile.
    /// </summary>
    protected new DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }


    /// <summary>
    /// Typed view of the running application object, cast in the same way as Profile.
    /// </summary>
    protected new ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }

    #endregion Properties

    #region Event Handler Methods

    #region Page events

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Settings load only on the initial GET, so values the user changed on the client are not
        // overwritten by a postback, callback or partial update.
        if (Page.IsPostBack || Page.IsCallback ||
            ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            return;

        }
        this.LoadSettings();
        // The settings button is usable only while the checkbox is ticked; the checkbox's client
        // onClick handler set in Page_PreRender takes over after load.
        btnTokenSettings.Disabled = !chkUseToken.Checked;
    }     

    protected void Page_PreRender(object sender, System.EventArgs e)
    {
        // Full postbacks still register the script, but callbacks and async postbacks skip it
        // because they do not re-render the page.
        if (Page.IsCallback || ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            return;
        }

        // Format template for String.Format: each placeholder receives a rendered ClientID, so
        // client functions can find controls whose server IDs are mangled by naming containers.
        string script = @"btnLaunchTokenSettingsModalPopupClientID = '{0}';
                                        ddlLongTokenTimesClientID = '{1}';
                                        ddlShortTokenTimesClientID = '{2}';
                                        tokenKeyClientID = '{3}';
                                        btnSaveTokenSettingsClientID = '{4}';
                                        btnTokenSettingsClientID = '{5}';
                                        chkEnableTokensClientID = '{6}';
                                        btnEnableTokensClientID = '{7}';
                                        lblTMessageClientID = '{8}';
                                        lblMessageClientID = '{9}';
                                        loadTokenSettingsClientID = '{10}';";

        String clientIDsScript = String.Format(script, 
                                               btnLaunchTokenSettingsModalPopup.ClientID,
                                               ddlLongTokenTime.ClientID,
                                               ddlShortTokenTime.ClientID,
                                               txtSharedKey.ClientID,
                                               btnSaveTokenSettings.ClientID,
                                               btnTokenSettings.ClientID,
                                               chkUseToken.ClientID,
                                               btnEnableTokens.ClientID,
                                               lblTMessage.ClientID,
                                               lblMessage.ClientID,
                                               loadTokenSettings.ClientID);

        // The fixed key "ClientIDs" keeps the script from being registered twice in one page
        // render.
        ScriptManager.RegisterStartupScript(this, this.GetType(), 
                                            "ClientIDs", clientIDsScript, true);

        chkUseToken.Attributes["onClick"] = "javascript:enableTokenService();";
    }

    public bool LoadSettings()
    {
        // Created outside the try so the finally block can always undo the impersonation, even
        // when a read fails.
        WindowsVistaImpersonation wvI = new WindowsVistaImpersonation();
        try
        {
            wvI.Impersonate();
            ISite _child = AGSInstanceUtil.GetWebApplicationForTokensDirectory();
           
            //get the require token from config file
            String appSettRequireToken = WebConfigHelper.GetAppSettingsKeyFromConfig(_child, "RequireToken");
            // A missing or empty RequireToken counts as false. Any other value goes to
            // Convert.ToBoolean, which accepts only "true" or "false" in any case and throws
            // FormatException otherwise.
            if (String.IsNullOrEmpty(appSettRequireToken)) 
            {
                chkUseToken.Checked = false;
            }
            else
            {
                chkUseToken.Checked = Convert.ToBoolean(appSettRequireToken);
            }

            ISite _sibling = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
            String provider = WebConfigHelper.GetDefaultProviderForMembership(_sibling);
            // Matched without case sensitivity through ToLower. With a default membership provider
            // such as "AspNetSqlMembershipProvider", which has no "windows" in its name, the
            // checkbox is shown but cannot be changed.
            if (!provider.ToLower().Contains("windows"))
            {
                chkUseToken.Enabled = false;
            }
        }
        finally
        {
            wvI.UndoImpersonation();
        }
        // Returns true whenever no exception escapes; failures leave as exceptions, not as false.
        return true;            
    }
    #endregion Page events

    #region CallbackButton Events
    /// <summary>
    /// Callback handler that saves the token lifetimes and the key, then tells the client to close
    /// the dialog, passing an error message or an empty string.
    /// </summary>
    protected void btnSave_Clicked(object sender, EventArgs e)
    {
        CallbackButton _cButton = sender as CallbackButton; //Just casting as a Callback Button
        
        //Get the requested settings to save
        String reqShortTokenTime = _cButton.CallbackArguments["shorttokentime"];
        String reqLongTokenTime = _cButton.CallbackArguments["longtokentime"];
        String reqTokenKey = _cButton.CallbackArguments["tokenkey"];
        //convert longTokenTime from days to mins
        Int32 longTokenTime = (Convert.ToInt32(reqLongTokenTime)) * 1440;

        String cbMessage = "";
        WindowsVistaImpersonation wvI = new WindowsVistaImpersonation();
        try
        {
            wvI.Impersonate();
            //save the settings
            SecurityHelper.SaveTokenSettings(longTokenTime.ToString(), reqShortTokenTime, reqTokenKey, "");

	
        }
        catch (ConfigurationErrorsException)
        {
            // A configuration error is shown as the localized unauthorized message, not the
            // exception text.
            cbMessage = Utility.MakeStringJavascriptSafe(Resources.ManagerResources.SecurityUnAuthorized);
        }
        catch (SecurityException se)
        {
            cbMessage = Utility.MakeStringJavascriptSafe(se.Message);
        }
        catch (Exception ee)
        {
            cbMessage = Utility.MakeStringJavascriptSafe(ee.Message);
        }
        finally
        {
            wvI.UndoImpersonation();
        }

        

        // cbMessage was already escaped by MakeStringJavascriptSafe, so it can sit inside the
        // single-quoted JavaScript literal.
        String js = String.Format("hideTokenSettingsModalDialog('{0}');", cbMessage);
        //returns message in javascript
        CallbackResultCollection jsResult = new CallbackResultCollection();
        jsResult.Add(new CallbackResult(null, null, "javascript", js));
        _cButton.CallbackResults.CopyFrom(jsResult);
    }
	
	protected void btnEnableTokens_Clicked(object sender, EventArgs e)
    {
        CallbackButton _cButton = sender as CallbackButton; //Just casting as a Callback Button
        // Convert.ToBoolean throws FormatException for any argument other than "true" or "false",
        // before impersonation starts.
        bool _useTokens = Convert.ToBoolean(_cButton.CallbackArguments["usetokens"]);

        // If EnableTokens succeeds, this stays empty, so the JavaScript result added at the end
        // carries no finishEnableTokens call.
        String scriptfinishEnableTokens = "";
        WindowsVistaImpersonation wvI = new WindowsVistaImpersonation();
        try
        {
            wvI.Impersonate();
            //set tokens on or off   
            SecurityHelper.EnableTokens(_useTokens);			
        }
        catch (ConfigurationErrorsException)
        {
            scriptfinishEnableTokens = String.Format(
                            "finishEnableTokens('{0}');",
                            Utility.MakeStringJavascriptSafe(Resources.ManagerResources.SecurityUnAuthorized)
                            );
        }
        catch (Exception ee)
        {
            scriptfinishEnableTokens = String.Format(
                            "finishEnableTokens('{0}');",
                            Utility.MakeStringJavascriptSafe(ee.Message)
                            );
        }
        finally
        {
            wvI.UndoImpersonation();
            
        }
        _cButton.CallbackResults.Add(new CallbackResult(null, null, "javascript", scriptfinishEnableTokens));
    }
    
    /// <summary>
    /// When the button associated with loading the token settings is clicked
    /// bind the current settings into the dialog
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void DoModalEventHandler(object sender, EventArgs e)
    {
        CallbackButton _cButton = sender as CallbackButton; //Just casting as a Callback Button
        	
        WindowsVistaImpersonation wvI = new WindowsVistaImpersonation();
        try
        {
            wvI.Impersonate();
            // Both binds read configuration files, so they run inside the impersonated section.
            // Their results are added in order: first the key panel, then the two lifetime panels.
            _cButton.CallbackResults.CopyFrom(this.BindSharedKey());
            _cButton.CallbackResults.CopyFrom(this.BindTokenTimes());
        }
        finally
        {
            wvI.UndoImpersonation();
        }
    }

    /// <summary>
    /// Bind the information for shared key to the UI on the Token Settings Dialog
    /// </summary>
    /// <returns>Callback Results collection for call back.</returns>
    private CallbackResultCollection BindSharedKey()
    {
        ISite _child = AGSInstanceUtil.GetWebApplicationForTokensDirectory();
        String tokenKeyValue = WebConfigHelper.GetAppSettingsKeyFromConfig(_child, "TokenKey");

        // A new TextBox is rendered instead of txtSharedKey. Its ID is set to txtSharedKey's
        // ClientID so the rendered element keeps the id that tokenKeyClientID points to on the
        // client.
        TextBox txtTokenKey = new TextBox();
        txtTokenKey.Width = Unit.Pixel(200);
        txtTokenKey.ID = txtSharedKey.ClientID;
        txtTokenKey.Text = tokenKeyValue;

        StringWriter w = new StringWriter();
        HtmlTextWriter tw = new HtmlTextWriter(w);
        txtTokenKey.RenderControl(tw);
        String postRenderTokenKey = w.ToString();
        w.Close();

        CallbackResultCollection residResults = new CallbackResultCollection();
        // The rendered HTML replaces SharedKeyPanel's inner content on the client.
        residResults.Add(new CallbackResult(SharedKeyPanel, "innercontent", postRenderTokenKey));
        return residResults;
    }

    /// <summary>
    /// Bind the information for token time to the Drop down list on the Token Settings Dialog
    /// </summary>
    /// <returns>Callback Results collection for call back.</returns>
    private CallbackResultCollection BindTokenTimes()
    {
        ISite _child = AGSInstanceUtil.GetWebApplicationForTokensDirectory();
        String longTokenTimeSetting = WebConfigHelper.GetAppSettingsKeyFromConfig(_child, "LongTokenTime");
        String shortTokenTimeSetting = WebConfigHelper.GetAppSettingsKeyFromConfig(_child, "ShortTokenTime");
        
        //Need to set defaults in case the configuration files are not fully initialized.
        if (String.IsNullOrEmpty(longTokenTimeSetting)) longTokenTimeSetting = "14400";
        // Defaults are in minutes. 14400 becomes 10 days in the long list, and 60 is the last
        // entry of the short list.
        if (String.IsNullOrEmpty(shortTokenTimeSetting)) shortTokenTimeSetting = "60";

        
        DropDownList longDDL = new DropDownList();
        // The variable longDDL holds the short lifetime (1 to 60 minutes) under
        // ddlShortTokenTime's client ID. The variable shortDDL holds the long lifetime in days
        // under ddlLongTokenTime's client ID.
        longDDL.ID = ddlShortTokenTime.ClientID;
        longDDL.Width = Unit.Pixel(150);
        DropDownList shortDDL = new DropDownList();
        shortDDL.ID = ddlLongTokenTime.ClientID;
        shortDDL.Width = Unit.Pixel(150);

        for (int i = 0; i < 60; i++)
        {
            longDDL.Items.Add(Convert.ToString(i + 1));
        }
 
        // The stored short value must be exactly one of "1" through "60". Setting SelectedValue to
        // a value not in the list throws ArgumentOutOfRangeException.
        longDDL.SelectedValue = shortTokenTimeSetting; 

        InitLongTokenTime(shortDDL, longTokenTimeSetting);
        
        // Render the list controls to HTML and return for innerContent of panels

        StringWriter w = new StringWriter();
        HtmlTextWriter tw = new HtmlTextWriter(w);
        shortDDL.RenderControl(tw);
        String postRenderShortDDL = w.ToString();
        w.Close();

        w = new StringWriter();
        tw = new HtmlTextWriter(w);
        longDDL.RenderControl(tw);
        String postRenderLongDDL = w.ToString();
        w.Close();

        CallbackResultCollection residResults = new CallbackResultCollection();

        // Each panel receives the list whose ID matches it: ShortTokenPanel gets the minutes list,
        // and LongTokenPanel gets the days list.
        residResults.Add(new CallbackResult(ShortTokenPanel, "innercontent", postRenderLongDDL));
        residResults.Add(new CallbackResult(LongTokenPanel, "innercontent", postRenderShortDDL));
        return residResults;
    }

    /// <summary>
    /// Initializes the Long token time.
    /// </summary>
    /// <param name="longDDL">The long DDL.</param>
    /// <param name="selectedValue">The selected value.</param>
    private void InitLongTokenTime(DropDownList longDDL, String selectedValue)
    {
        longDDL.Items.Add("1");
        longDDL.Items.Add("2");
        longDDL.Items.Add("5");
        longDDL.Items.Add("10");
        longDDL.Items.Add("20");
        longDDL.Items.Add("30");
        longDDL.Items.Add("60");
        longDDL.Items.Add("90");
        longDDL.Items.Add("180");
        longDDL.Items.Add("365");

        // Converts minutes to days with integer division, so 14400 gives "10". The result must be
        // one of the day values listed above, or setting SelectedValue throws. A non-numeric
        // setting throws FormatException.
        longDDL.SelectedValue = (Convert.ToInt32(selectedValue) / 1440).ToString();
    }

    #endregion CallbackButton Events

    #endregion Event Handler Methods
    
}
