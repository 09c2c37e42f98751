using System;
using System.ComponentModel;
using System.Web.UI;

namespace ESRI.ArcGIS.Manager.Framework.Controls
{
    /// <summary>
    /// A button whose click reaches the server as a client callback instead of a postback: the
    /// page's script calls CallbackButton.Invoke(clientId, { name: value, ... }) (a click without
    /// OnClientClick sends no arguments), the server raises Click with the arguments in
    /// CallbackArguments, and the handler's CallbackResults are applied on the page.
    /// </summary>
    [DefaultEvent("Click")]
    public class CallbackButton : CompositeControl
    {
        public event EventHandler Click;

        public string Text
        {
            get { return ViewState["Text"] as string ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        /// <summary>
        /// Script run on a click in the browser, instead of a callback without arguments.
        /// </summary>
        public string OnClientClick
        {
            get { return ViewState["OnClientClick"] as string ?? string.Empty; }
            set { ViewState["OnClientClick"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Input; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            string onClick = OnClientClick;
            if (string.IsNullOrEmpty(onClick))
                onClick = "CallbackButton.Invoke(this.id); return false;";
            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, onClick);
            base.AddAttributesToRender(writer);
        }

        protected override void OnCallback()
        {
            EventHandler click = Click;
            if (click != null)
                click(this, EventArgs.Empty);
        }
    }
}
