using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// One entry of the Manager's menu.
    /// </summary>
    public interface IManagerMenuItem
    {
        string ModuleId { get; }

        string Id { get; }

        string Title { get; }

        /// <summary>
        /// The page the entry opens, app-relative ("~/Modules/Services/OrganizeServices.aspx").
        /// </summary>
        string Url { get; }

        /// <summary>
        /// True for pages that talk to the GIS server; their edition and level are checked.
        /// </summary>
        bool SOMDependent { get; }

        ServerLevel ServerLevel { get; }

        ServerEdition ServerEdition { get; }
    }

    /// <summary>
    /// The Manager's menu, read from the web app's menu definition ~/App_Data/Menu.xml:
    /// <code>
    /// &lt;Menu&gt;
    ///   &lt;Module id="Services" title="Services"&gt;
    ///     &lt;MenuItem id="OrganizeServices" title="Manage Services"
    ///               url="~/Modules/Services/OrganizeServices.aspx" somDependent="true" /&gt;
    ///   &lt;/Module&gt;
    /// &lt;/Menu&gt;
    /// </code>
    /// An item may name the least serverLevel and serverEdition it needs (names or numbers of
    /// the enums); without them it needs none (Undefined).
    /// </summary>
    public static class ManagerApplication
    {
        public const string MenuFile = "~/App_Data/Menu.xml";

        /// <summary>
        /// All menu entries in the order of the definition; none when the app has no menu file.
        /// </summary>
        public static IList<IManagerMenuItem> MenuItems
        {
            get
            {
                string path = HostingEnvironment.MapPath(MenuFile);
                if (path == null || !File.Exists(path))
                    return new List<IManagerMenuItem>();
                return ReadMenu(XElement.Load(path));
            }
        }

        /// <summary>
        /// The entry with this module and item id (case-insensitive), null if the menu has none.
        /// </summary>
        public static IManagerMenuItem FindMenuItem(string moduleId, string menuItemId)
        {
            return MenuItems.FirstOrDefault(item =>
                string.Equals(item.ModuleId, moduleId, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(item.Id, menuItemId, StringComparison.OrdinalIgnoreCase));
        }

        private static IList<IManagerMenuItem> ReadMenu(XElement menu)
        {
            List<IManagerMenuItem> items = new List<IManagerMenuItem>();
            foreach (XElement module in menu.Elements("Module"))
            {
                string moduleId = (string)module.Attribute("id");
                foreach (XElement item in module.Elements("MenuItem"))
                {
                    items.Add(new MenuItem
                    {
                        ModuleId = moduleId,
                        Id = (string)item.Attribute("id"),
                        Title = (string)item.Attribute("title") ?? string.Empty,
                        Url = (string)item.Attribute("url") ?? string.Empty,
                        SOMDependent = (bool?)item.Attribute("somDependent") ?? false,
                        ServerLevel = ParseEnum<ServerLevel>((string)item.Attribute("serverLevel")),
                        ServerEdition = ParseEnum<ServerEdition>((string)item.Attribute("serverEdition")),
                    });
                }
            }
            return items;
        }

        private static T ParseEnum<T>(string value) where T : struct
        {
            return string.IsNullOrEmpty(value) ? default(T) : (T)Enum.Parse(typeof(T), value, true);
        }

        private class MenuItem : IManagerMenuItem
        {
            public string ModuleId { get; set; }

            public string Id { get; set; }

            public string Title { get; set; }

            public string Url { get; set; }

            public bool SOMDependent { get; set; }

            public ServerLevel ServerLevel { get; set; }

            public ServerEdition ServerEdition { get; set; }
        }
    }
}
