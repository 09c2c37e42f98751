using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;

namespace ESRI.ArcGIS.Manager.Framework.Controls
{
    public delegate void TreeViewPlusNodeEventHandler(object sender, TreeViewPlusNodeEventArgs e);

    /// <summary>
    /// A tree of nodes with check boxes that works through callbacks: a click on a node's check box
    /// calls the tree back with the node, which takes the new state and raises NodeChecked; the
    /// handler changes nodes and calls Refresh on the tree or a node, which queues the redrawn
    /// markup in CallbackResults. The nodes live in the session, so they outlast the callbacks and
    /// postbacks of one page.
    /// </summary>
    public class TreeViewPlus : CompositeControl
    {
        public event TreeViewPlusNodeEventHandler NodeChecked;

        private TreeViewPlusNodeCollection nodes;

        /// <summary>
        /// The top-level nodes.
        /// </summary>
        public TreeViewPlusNodeCollection Nodes
        {
            get
            {
                if (nodes == null)
                {
                    string key = "TreeViewPlus:" + (Page == null ? string.Empty : Page.AppRelativeVirtualPath) + ":" + UniqueID;
                    HttpContext context = HttpContext.Current;
                    if (context != null && context.Session != null)
                    {
                        nodes = context.Session[key] as TreeViewPlusNodeCollection;
                        if (nodes == null)
                            context.Session[key] = nodes = new TreeViewPlusNodeCollection(null);
                    }
                    else
                        nodes = new TreeViewPlusNodeCollection(null);
                }
                nodes.Tree = this;
                return nodes;
            }
        }

        /// <summary>
        /// Queues the whole tree's markup as a callback result.
        /// </summary>
        public void Refresh()
        {
            CallbackResults.Add(new CallbackResult(this, "content", RenderHtml(this)));
        }

        /// <summary>
        /// A node's check box was clicked: arguments "node" (the node's index path, "0_2") and
        /// "checked" ("true"/"false").
        /// </summary>
        protected override void OnCallback()
        {
            TreeViewPlusNode node = Nodes.FindByPath(CallbackArguments["node"]);
            if (node == null)
                return;
            node.Checked = string.Equals(CallbackArguments["checked"], "true", StringComparison.OrdinalIgnoreCase);
            TreeViewPlusNodeEventHandler handler = NodeChecked;
            if (handler != null)
                handler(this, new TreeViewPlusNodeEventArgs(node));
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RenderNodes(writer, Nodes);
        }

        internal string NodeClientID(TreeViewPlusNode node)
        {
            return ClientID + "_n" + node.Path;
        }

        private void RenderNodes(HtmlTextWriter writer, TreeViewPlusNodeCollection list)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (TreeViewPlusNode node in list)
                RenderNode(writer, node);
            writer.RenderEndTag();
        }

        internal void RenderNode(HtmlTextWriter writer, TreeViewPlusNode node)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, NodeClientID(node));
            writer.RenderBeginTag(HtmlTextWriterTag.Li);
            if (node.Nodes.Count > 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "cursor:pointer");
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick,
                    "var l = this.parentNode.getElementsByTagName('ul')[0]; var o = l.style.display == 'none'; l.style.display = o ? '' : 'none'; this.innerHTML = o ? '-' : '+';");
                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                writer.Write(node.Expanded ? "-" : "+");
                writer.RenderEndTag();
            }
            if (node.ShowCheckBox)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                if (node.Checked)
                    writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick,
                    string.Format("CallbackButton.Invoke('{0}', {{ node: '{1}', checked: this.checked }});", ClientID, node.Path));
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.WriteEncodedText(node.Text ?? string.Empty);
            writer.RenderEndTag();
            if (node.Nodes.Count > 0)
            {
                if (!node.Expanded)
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                RenderNodes(writer, node.Nodes);
            }
            writer.RenderEndTag();
        }

        internal static string RenderHtml(Action<HtmlTextWriter> render)
        {
            using (StringWriter text = new StringWriter())
            {
                using (HtmlTextWriter writer = new HtmlTextWriter(text))
                    render(writer);
                return text.ToString();
            }
        }

        private static string RenderHtml(Control control)
        {
            return RenderHtml(control.RenderControl);
        }
    }

    /// <summary>
    /// A node of a TreeViewPlus: a value (e.g. a layer id), the text shown, a check box and child nodes.
    /// </summary>
    [Serializable]
    public class TreeViewPlusNode
    {
        private readonly TreeViewPlusNodeCollection nodes;

        public TreeViewPlusNode(string value, string text)
        {
            Value = value;
            Text = text;
            nodes = new TreeViewPlusNodeCollection(this);
        }

        public string Value { get; set; }

        public string Text { get; set; }

        public bool ShowCheckBox { get; set; }

        public bool Checked { get; set; }

        public bool Expanded { get; set; }

        public TreeViewPlusNodeCollection Nodes
        {
            get { return nodes; }
        }

        /// <summary>
        /// The node this one is a child of, null for a top-level node.
        /// </summary>
        public TreeViewPlusNode Parent
        {
            get { return Owner == null ? null : Owner.Owner; }
        }

        internal TreeViewPlusNodeCollection Owner { get; set; }

        /// <summary>
        /// The indexes from the top down, e.g. "0_2" for the third child of the first node.
        /// </summary>
        internal string Path
        {
            get
            {
                string index = Owner == null ? "0" : Owner.IndexOf(this).ToString();
                return Parent == null ? index : Parent.Path + "_" + index;
            }
        }

        internal TreeViewPlus Tree
        {
            get
            {
                TreeViewPlusNode top = this;
                while (top.Parent != null)
                    top = top.Parent;
                return top.Owner == null ? null : top.Owner.Tree;
            }
        }

        /// <summary>
        /// Queues this node's markup (with its children) as a callback result of its tree.
        /// </summary>
        public void Refresh()
        {
            TreeViewPlus tree = Tree;
            if (tree == null)
                return;
            string html = TreeViewPlus.RenderHtml(writer => tree.RenderNode(writer, this));
            tree.CallbackResults.Add(new CallbackResult(null, tree.NodeClientID(this), "content", html));
        }
    }

    /// <summary>
    /// The child nodes of a node, or the top-level nodes of a tree.
    /// </summary>
    [Serializable]
    public class TreeViewPlusNodeCollection : List<TreeViewPlusNode>
    {
        [NonSerialized]
        private TreeViewPlus tree;

        internal TreeViewPlusNodeCollection(TreeViewPlusNode owner)
        {
            Owner = owner;
        }

        internal TreeViewPlusNode Owner { get; private set; }

        internal TreeViewPlus Tree
        {
            get { return tree; }
            set { tree = value; }
        }

        public new void Add(TreeViewPlusNode node)
        {
            node.Owner = this;
            base.Add(node);
        }

        internal TreeViewPlusNode FindByPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            TreeViewPlusNodeCollection list = this;
            TreeViewPlusNode node = null;
            foreach (string part in path.Split('_'))
            {
                int index;
                if (list == null || !int.TryParse(part, out index) || index < 0 || index >= list.Count)
                    return null;
                node = list[index];
                list = node.Nodes;
            }
            return node;
        }
    }

    public class TreeViewPlusNodeEventArgs : EventArgs
    {
        public TreeViewPlusNodeEventArgs(TreeViewPlusNode node)
        {
            Node = node;
        }

        public TreeViewPlusNode Node { get; private set; }
    }
}
