/*
 * Builds and caches the list of server object types reported by the server admin, along with their
 * extension info entries, and drives the HTML property panels used to view and save a service's
 * extension settings. The constructor fills a static cache on first use, and later instances reuse
 * that list. Loading and saving a panel both resolve a configurator from the extension's type
 * name, falling back to a default one. Each configurator runs against a server context that is
 * released in a finally block. Dispose releases only the manager held by this instance.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;
using System.Resources;
using System.Reflection;
using System.Security;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.GlobeCore;
using ESRI.ArcGIS.ServerManager;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.ServerManager;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    #region Extension handling functionality
    internal class ExtensionManager : ServerManagerBase, IExtensionManager
    {
        //cache this list into static variable so that we only create it once.
        private static List<IServerObjectType> _serverObjectTypes;
        /// <summary>
        /// Each instance keeps the manager passed to its own constructor, and Dispose releases
        /// only that instance's manager.
        /// </summary>
        private IServerObjectManager2 _svrManager = null;

        #region Constructors
        /// <summary>
        /// The constructor stores both COM interfaces before filling the cache, because
        /// GetServerObjectTypes reads the admin stored here.
        /// </summary>
        public ExtensionManager(IServerObjectAdmin2 svrAdmin, IServerObjectManager2 svrManager)
        {
            _svrAdmin = svrAdmin;
            _svrManager = svrManager;
            GetServerObjectTypes();
        }
        #endregion

        #region public methods
        public List<IServerObjectType> GetServerObjectTypes()
        {

            // Once the cache is built, every later call returns the same shared list, whichever
            // admin the calling instance holds.
            if (_serverObjectTypes != null) return _serverObjectTypes;

            _serverObjectTypes = new List<IServerObjectType>();

            IEnumServerObjectType enumSOT = _svrAdmin.GetTypes();
            enumSOT.Reset();
            IServerObjectType4 serverObjectType;
            IServerObjectExtensionType3 serverObjectExtensionType;

            // The cast uses "as", so the loop ends either when Next returns null or when an item
            // does not implement IServerObjectType4, and nothing after that item is read.
            while ((serverObjectType = enumSOT.Next() as IServerObjectType4) != null)
            {
                //Skip if soty.Name is not specified.
                if (String.IsNullOrEmpty(serverObjectType.Name)) continue;

                //only work on services where the extensions are configured
                if (!ExtensionConfiguration.IsServerObjectTypeRegistered(serverObjectType.Name) && !AppSettings.ShowNonRegisteredServerObjectTypes)
                    continue;

                // Each type is built inside its own try block, so an exception drops only that
                // type and the loop moves on to the next one.
                try
                {
                    object names, values;
                    ServerObjectType obj = new ServerObjectType();

                    //Read and set server object properties
                    obj.CLSID = serverObjectType.CLSID;
                    obj.Description = serverObjectType.Description;
                    obj.DisplayName = serverObjectType.DisplayName;
                    obj.IsolationLevel = serverObjectType.IsolationLevel;
                    obj.Name = serverObjectType.Name;

                    //Read Server object info
                    serverObjectType.Info.GetAllProperties(out names, out values);
                    // Names and values are paired by index, and each value is cast to string. A
                    // non-string value throws, and that type is then skipped by the catch.
                    for (int i = 0; i < ((string[])names).Length; i++)
                    {
                        obj.Info.Add(((string[])names)[i], (string)((object[])values)[i]);
                    }

                    //Read and create IExtensionInfo
                    IExtensionInfo exInfo = ExtensionFactory.CreateNewExtensionInfo(serverObjectType.Name);
                    // The type itself gets an extension entry only when the factory recognises its
                    // name, and that entry shares the info collection read above.
                    if (exInfo != null)
                    {
                        exInfo.Info = obj.Info;
                        exInfo.DisplayName = obj.DisplayName;
                        obj.Extensions.Add(exInfo);
                    }


                    //Create ExtensionInfo for all extension types
                    IEnumServerObjectExtensionType enumSOExType = (_svrAdmin as IServerObjectAdmin6).GetExtensionTypes(serverObjectType.Name);
                    // If the admin does not implement IServerObjectAdmin6, the "as" cast yields
                    // null and the call throws, so the catch drops the whole type.
                    if (enumSOExType != null)
                    {
                        while ((serverObjectExtensionType = enumSOExType.Next() as IServerObjectExtensionType3) != null)
                        {
                            // Extension types the factory does not recognise are left out of
                            // obj.Extensions.
                            exInfo = ExtensionFactory.CreateNewExtensionInfo(serverObjectExtensionType.Name);
                            if (exInfo != null)
                            {
                                exInfo.DisplayName = serverObjectExtensionType.DisplayName;
                                serverObjectExtensionType.Info.GetAllProperties(out names, out values);
                                for (int i = 0; i < ((string[])names).Length; i++)
                                {
                                    exInfo.Info.Add(((string[])names)[i], (string)((object[])values)[i]);
                                }
                                obj.Extensions.Add(exInfo);
                            }
                        }
                    }

                    //Apply custom extension settings
                    if (obj.Extensions != null && obj.Extensions.Count > 0)
                    {
                        ExtensionInfoSettings exInfo_cfg;
                        // Configured settings are matched by TypeName, so the type's own entry and
                        // its extension entries can each be customised.
                        foreach (IExtensionInfo exInfoFoundInGSB in obj.Extensions)
                        {
                            exInfo_cfg = ExtensionConfiguration.FindExtensionSettingsByName(exInfoFoundInGSB.TypeName);
                            if (exInfo_cfg != null)
                            {
                                exInfoFoundInGSB.ApplyCustomSettings(exInfo_cfg);
                            }
                        }
                    }

                    //Apply ServerObjectType extraction customization
                    ServerObjectTypeSettings sot_cfg = ExtensionConfiguration.FindServerObjectTypeSettingsByTypeName(serverObjectType.Name);
                    // File extension settings are copied only when configuration exists for this
                    // type name. Otherwise they keep whatever ServerObjectType starts with.
                    if (sot_cfg != null)
                    {
                        obj.FileExtensionProvider = sot_cfg.FileExtensionProvider;
                        obj.FileExtensions = sot_cfg.FileExtensions;
                    }

                    //Add the IServerObjectType object to the collection
                    _serverObjectTypes.Add(obj);

                }
                catch
                {
                    //continue to the next one
                }


            }
            return _serverObjectTypes;
        }

        /// <summary>
        /// This stays null until some instance has been constructed, because only
        /// GetServerObjectTypes assigns it.
        /// </summary>
        public static List<IServerObjectType> ServerObjectTypes { get { return _serverObjectTypes; } }

        /// <summary>
        /// The match is case-insensitive and returns the first hit, or null. This needs the cache
        /// to be built first, since foreach over a null list throws.
        /// </summary>
        public static IServerObjectType GetServerObjectTypeByName(string typeName)
        {

            foreach (IServerObjectType type in ServerObjectTypes)
                if (string.Compare(type.Name, typeName, true) == 0) return type;
            return null;

        }

        /// <summary>
        /// Renders the panel with the service's current configuration properties as input. An
        /// exception from the configurator becomes the HTML text instead of being thrown. Element
        /// ids and script are read from the configurator after the context is released.
        /// </summary>
        public ExtensionPropertiesMessage GetExtensionPropertyPanelHTML(IExtensionInfo exInfo, bool isEnabled, string serviceEndPoint, string serviceName, string serviceTypeName)
        {

            //load the customized setting property view
            NameValueCollection saveToProps = GetPropertiesForService(serviceName, serviceTypeName);

            IServerObjectExtensionConfigurator sec = null;
            ExtensionPropertiesMessage exProps = new ExtensionPropertiesMessage();
            if (!string.IsNullOrEmpty(exInfo.ConfiguratorTypeName))
            {
                // A missing type makes Type.GetType return null, and a type that does not
                // implement the interface makes the cast yield null. Either way the default
                // configurator is used.
                Type t = Type.GetType(exInfo.ConfiguratorTypeName);

                if (t != null)
                {
                    object o = Activator.CreateInstance(t);
                    sec = o as IServerObjectExtensionConfigurator;
                }

            }
            if (sec == null)
            {
                sec = new DefaultExtensionConfigurator();
            }

            // The context is obtained before the try block, so the finally block always releases a
            // context that was actually created.
            IServerContext serverContext = this.GetServerContext(serviceName, serviceTypeName);
            try
            {
                exProps.html = sec.LoadConfigurator(serverContext, saveToProps, exInfo.Properties, exInfo.Info, isEnabled, serviceEndPoint, serviceName, serviceTypeName);
            }
            catch (Exception ex)
            {
                exProps.html = ex.Message;

            }
            finally
            {
                serverContext.ReleaseContext();
            }
            exProps.ids = sec.HtmlElementIds;
            exProps.javascript = sec.SupportingJavaScript;
            return exProps;
        }

        /// <summary>
        /// Copies the service's configuration properties into a name/value collection. Any failure
        /// is swallowed, so the caller gets whatever was copied before it, possibly nothing.
        /// </summary>
        private NameValueCollection GetPropertiesForService(string serviceName, string serviceTypeName)
        {
            NameValueCollection nvc = new NameValueCollection();
            IServerObjectConfiguration3 soConfig3 = null;
            try
            {
                soConfig3 = (IServerObjectConfiguration3)_svrAdmin.GetConfiguration(serviceName, serviceTypeName);

                object names, values;
                soConfig3.Properties.GetAllProperties(out names, out values);
                for (int i = 0; i < ((string[])names).Length; i++)
                {
                    nvc.Add(((string[])names)[i], (string)((object[])values)[i]);
                }

            }
            catch { /* eat all*/}
            finally { ServerManagerBase.ReleaseComObject(soConfig3); }
            return nvc;
        }

        /// <summary>
        /// Loads the configurator first with an empty property collection so it can set up its
        /// supporting info, then saves the request values. Unlike the load path, exceptions here
        /// propagate to the caller after the context is released.
        /// </summary>
        public NameValueCollection SaveExtensionPropertyPanel(IExtensionInfo exInfo, bool isEnabled, NameValueCollection request, out NameValueCollection infoProps, string serviceEndPoint, string serviceName, string serviceTypeName)
        {

            // This initial collection is replaced by SaveProperties through its out parameter.
            NameValueCollection retVal = new NameValueCollection();
            NameValueCollection tmpProps = new NameValueCollection();
            infoProps = new NameValueCollection();
            IServerObjectExtensionConfigurator sec = null;
            if (!string.IsNullOrEmpty(exInfo.ConfiguratorTypeName))
            {
                Type t = Type.GetType(exInfo.ConfiguratorTypeName);

                if (t != null)
                {
                    object o = Activator.CreateInstance(t);
                    sec = o as IServerObjectExtensionConfigurator;
                }
            }
            if (sec == null)
            {
                sec = new DefaultExtensionConfigurator();
            }

            IServerContext serverContext = this.GetServerContext(serviceName, serviceTypeName);
            try
            {
                //load supporting info first
                sec.LoadConfigurator(serverContext, tmpProps, exInfo.Properties, exInfo.Info, isEnabled, serviceEndPoint, serviceName, serviceTypeName);

                sec.SaveProperties(serverContext, request, isEnabled, out retVal, out infoProps);
            }
            finally
            {
                serverContext.ReleaseContext();
            }
            return retVal;
        }

        /// <summary>
        /// The GetConfiguration result is discarded, so its only effect is to throw when the
        /// service cannot be found. In that case, or if creating the named context fails, a context
        /// with null names is created instead.
        /// </summary>
        private IServerContext GetServerContext(string serviceName, string typeName)
        {
            IServerContext serverContext = null;
            try
            {
                //load properties from IServerObjectConfigurator
                _svrAdmin.GetConfiguration(serviceName, typeName);
                serverContext = _svrManager.CreateServerContext(serviceName, typeName);
            }
            catch
            {
                serverContext = _svrManager.CreateServerContext(null, null);
            }
            return serverContext;
        }

        public IExtensionInfo CreateNewExtensionInfo(string extensionName)
        {
            IExtensionInfo exInfo = ExtensionFactory.CreateNewExtensionInfo(extensionName);
            // Publish defaults are applied on top of whatever the factory set up for this name.
            exInfo.SetPublishDefault();
            return exInfo;
        }
        /// <summary>
        /// The static type cache is left intact, so later instances still reuse it.
        /// </summary>
        public override void Dispose()
        {
            // Releases this instance's manager.
            ReleaseComObject(_svrManager);
            _svrManager = null;
            base.Dispose();
        }
        #endregion
    }
    #endregion

    #region GlobeServerExtensionInfo
    /// <summary>
    /// Adds nothing beyond the base constructor, and keeps the type serializable.
    /// </summary>
    [Serializable()]
    public class GlobeServerExtensionInfo : ExtensionInfo
    {
        public GlobeServerExtensionInfo(string typename) : base(typename)
        {
        }
    }
    #endregion
}
