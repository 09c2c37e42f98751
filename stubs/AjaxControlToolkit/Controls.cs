// Stand-in for the AjaxControlToolkit library: the extenders and tab controls the Manager's pages
// use, as plain controls. Each renders its markup and starts its client behaviour from the
// script AjaxControlToolkit.js; the behaviour is found on the client by its id ($find(id)):
// a modal popup shows and hides its panel, a watermark shows a hint in an empty text box, a
// masked edit keeps typed characters to its mask, and a tab container shows one tab at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    /// <summary>
    /// Registers the client runtime once per page and starts one behaviour.
    /// </summary>
    internal static class ClientRuntime
    {
        private static readonly Lazy<string> Script = new Lazy<string>(() =>
        {
            using (Stream stream = typeof(ClientRuntime).Assembly.GetManifestResourceStream("AjaxControlToolkit.js"))
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        });

        /// <summary>
        /// Creates the behaviour of a kind on the client once the page has loaded, with the given
        /// settings (serialized as JSON).
        /// </summary>
        public static void Start(Control control, string kind, string id, object settings)
        {
            string start = string.Format("AjaxControlToolkit.create('{0}','{1}',{2});", kind, id, new JavaScriptSerializer().Serialize(settings));
            if (ScriptManager.GetCurrent(control.Page) != null)
            {
                ScriptManager.RegisterClientScriptBlock(control, typeof(ClientRuntime), "AjaxControlToolkit", Script.Value, true);
                ScriptManager.RegisterStartupScript(control, typeof(ClientRuntime), id, start, true);
            }
            else
            {
                control.Page.ClientScript.RegisterClientScriptBlock(typeof(ClientRuntime), "AjaxControlToolkit", Script.Value, true);
                control.Page.ClientScript.RegisterStartupScript(typeof(ClientRuntime), id, start, true);
            }
        }

        /// <summary>
        /// The client id of a control named by its server id, looked up from the naming container
        /// outwards; the id itself when no control has it.
        /// </summary>
        public static string ClientIdOf(Control from, string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            for (Control container = from.NamingContainer; container != null; container = container.NamingContainer)
            {
                Control found = container.FindControl(id);
                if (found != null)
                    return found.ClientID;
            }
            return id;
        }
    }

    /// <summary>
    /// Base of the extenders: the control extended, and the client id of the behaviour (its
    /// BehaviorID, else its own client id).
    /// </summary>
    public abstract class ExtenderControlBase : Control
    {
        public string TargetControlID { get; set; }

        public string BehaviorID { get; set; }

        public bool Enabled { get; set; } = true;

        protected string BehaviorClientID
        {
            get { return string.IsNullOrEmpty(BehaviorID) ? ClientID : BehaviorID; }
        }

        protected abstract string Kind { get; }

        protected abstract object Settings { get; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Enabled && Visible)
                ClientRuntime.Start(this, Kind, BehaviorClientID, Settings);
        }
    }

    /// <summary>
    /// Shows a panel as a modal popup over the page when its target is clicked (or show() is
    /// called); the OK and cancel controls hide it and run their scripts.
    /// </summary>
    public class ModalPopupExtender : ExtenderControlBase
    {
        public string PopupControlID { get; set; }

        public string OkControlID { get; set; }

        public string CancelControlID { get; set; }

        public string OnOkScript { get; set; }

        public string OnCancelScript { get; set; }

        public string BackgroundCssClass { get; set; }

        protected override string Kind
        {
            get { return "ModalPopup"; }
        }

        protected override object Settings
        {
            get
            {
                return new Dictionary<string, object>
                {
                    { "target", ClientRuntime.ClientIdOf(this, TargetControlID) },
                    { "popup", ClientRuntime.ClientIdOf(this, PopupControlID) },
                    { "ok", ClientRuntime.ClientIdOf(this, OkControlID) },
                    { "cancel", ClientRuntime.ClientIdOf(this, CancelControlID) },
                    { "onOk", OnOkScript },
                    { "onCancel", OnCancelScript },
                    { "backgroundCssClass", BackgroundCssClass }
                };
            }
        }
    }

    /// <summary>
    /// Shows a hint in its text box while the box is empty.
    /// </summary>
    public class TextBoxWatermarkExtender : ExtenderControlBase
    {
        public string WatermarkText { get; set; }

        public string WatermarkCssClass { get; set; }

        protected override string Kind
        {
            get { return "Watermark"; }
        }

        protected override object Settings
        {
            get
            {
                return new Dictionary<string, object>
                {
                    { "target", ClientRuntime.ClientIdOf(this, TargetControlID) },
                    { "text", WatermarkText },
                    { "cssClass", WatermarkCssClass }
                };
            }
        }
    }

    /// <summary>
    /// Keeps what is typed in its text box to a mask: 9 a digit, L a letter, $ a letter or space,
    /// C or ? any character, other characters as they stand.
    /// </summary>
    public class MaskedEditExtender : ExtenderControlBase
    {
        public string Mask { get; set; }

        protected override string Kind
        {
            get { return "MaskedEdit"; }
        }

        protected override object Settings
        {
            get
            {
                return new Dictionary<string, object>
                {
                    { "target", ClientRuntime.ClientIdOf(this, TargetControlID) },
                    { "mask", Mask ?? string.Empty }
                };
            }
        }
    }

    /// <summary>
    /// One tab of a TabContainer: its header text and, as child controls, its content.
    /// </summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class TabPanel : WebControl
    {
        public TabPanel()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public string HeaderText { get; set; }

        public string OnClientClick { get; set; }
    }

    /// <summary>
    /// Tabs with a header row; one tab's content shows at a time. The active tab is kept across
    /// postbacks in a hidden field.
    /// </summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class TabContainer : WebControl, IPostBackDataHandler
    {
        public TabContainer()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public int ActiveTabIndex { get; set; }

        public string OnClientActiveTabChanged { get; set; }

        public IList<TabPanel> Tabs
        {
            get { return Controls.OfType<TabPanel>().ToList(); }
        }

        private string StateFieldName
        {
            get { return UniqueID + "$ActiveTab"; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            int index;
            if (int.TryParse(postCollection[StateFieldName], out index))
                ActiveTabIndex = index;
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientRuntime.Start(this, "Tabs", ClientID, new Dictionary<string, object>
            {
                { "tabs", Tabs.Select(t => t.ClientID).ToArray() },
                { "active", ActiveTabIndex },
                { "state", ClientID + "_ActiveTab" },
                { "onChanged", OnClientActiveTabChanged }
            });
        }

        /// <summary>
        /// The header row (one link per tab), the state field, then the tabs, all but the active
        /// one hidden.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            IList<TabPanel> tabs = Tabs;
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ajax__tab_header");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            for (int i = 0; i < tabs.Count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Id, tabs[i].ClientID + "_tab");
                writer.AddAttribute(HtmlTextWriterAttribute.Class, i == ActiveTabIndex ? "ajax__tab_active" : "ajax__tab_inactive");
                if (!tabs[i].Visible)
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "#");
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format("{0}$find('{1}').set_activeTabIndex({2});return false;", tabs[i].OnClientClick, ClientID, i));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(tabs[i].HeaderText ?? string.Empty);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_ActiveTab");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, StateFieldName);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, ActiveTabIndex.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ajax__tab_body");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            for (int i = 0; i < tabs.Count; i++)
            {
                if (i != ActiveTabIndex)
                    tabs[i].Style[HtmlTextWriterStyle.Display] = "none";
                tabs[i].RenderControl(writer);
            }
            writer.RenderEndTag();
        }
    }
}
