using System;
using System.IO;
using System.Web.UI;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// Base of the Manager's pages: names the module and menu item a page belongs to (by default
    /// the folder under ~/Modules/ and the page's file name, e.g. ~/Modules/Services/OrganizeServices.aspx
    /// is module "Services", item "OrganizeServices") and shows its title in the shell.
    /// </summary>
    public abstract class ManagerWebPageBase : Page
    {
        private const string ModulesFolder = "~/Modules/";

        protected virtual string PageTitle
        {
            get { IManagerMenuItem item = ManagerApplication.FindMenuItem(ModuleId, MenuItemId); return item == null ? string.Empty : item.Title; }
        }

        protected virtual string MenuItemId
        {
            get { return Path.GetFileNameWithoutExtension(AppRelativeVirtualPath ?? string.Empty); }
        }

        /// <summary>
        /// The first folder below ~/Modules/ (else the page's own folder).
        /// </summary>
        protected virtual string ModuleId
        {
            get
            {
                string path = AppRelativeVirtualPath ?? string.Empty;
                if (path.StartsWith(ModulesFolder, StringComparison.OrdinalIgnoreCase))
                {
                    string rest = path.Substring(ModulesFolder.Length);
                    int slash = rest.IndexOf('/');
                    if (slash > 0)
                        return rest.Substring(0, slash);
                }
                return Path.GetFileName(Path.GetDirectoryName(path.TrimStart('~', '/')) ?? string.Empty);
            }
        }

        /// <summary>
        /// True while the page serves a partial (UpdatePanel) postback.
        /// </summary>
        protected bool IsAsyncPostback
        {
            get
            {
                ScriptManager manager = ScriptManager.GetCurrent(this);
                return manager != null && manager.IsInAsyncPostBack;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            string title = PageTitle;
            if (!IsCallback && !IsAsyncPostback && !string.IsNullOrEmpty(title))
            {
                string script = string.Format("if (top.ManagerApplication) top.ManagerApplication.SetPageTitle('{0}');", Utility.MakeStringJavascriptSafe(title));
                ClientScript.RegisterStartupScript(GetType(), "SetTitle", script, true);
            }
        }
    }
}
