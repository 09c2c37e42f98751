/*
 * Exposes the designer-declared service type drop-down and general label as public properties for
 * hosts.
 */
using System.Web.UI.WebControls;

public partial class Services_UserControls_ServiceGeneral : System.Web.UI.UserControl
{
    public DropDownList ServicesDropDown
    {
        get { return ddlServiceType; }
    }

    public Label lblServiceGeneral
    {
        get { return ServiceGeneralLabel; }
    }
}
