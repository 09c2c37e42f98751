using System;
using ESRI.ArcGIS.Manager.Framework;


namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Base class for ARcGIS Server Manager web pages
    /// </summary>
    public abstract class ManagerWebPage : ManagerWebPageBase
    {
        #region Protected methods
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            //Enforse the edition and level restrictions specified in the SOM dependent menu item i.e. 
            //the user will be redirected to the welcome page with an error message if the SOM dependent
            //menu item is not available.
            if (!IsAsyncPostback)
            {
                IManagerMenuItem menuItem = ManagerApplication.FindMenuItem(ModuleId, MenuItemId);

                //make sure we're in the SOM dependent menu item
                if (menuItem != null && menuItem.SOMDependent)
                {
                    // fetch the ServerEdition and ServerLevel values as applicable for SOM. NOTE: This call to Server
                    // can be very expensive.
                    ServerEdition edition = SOMStatusProviderFactory.GetSOMServerEdition();
                    ServerLevel level = SOMStatusProviderFactory.GetSOMServerLevel();                
                    
                    AssertServerLevelAndEditionForMenuItem(menuItem, level, edition);
                }
            }
        }

        #endregion

        #region Private methods       

        /// <summary>
        /// checks for the availability of the menu item ServerLevel and ServerEdition with SOM status. Throws an exception if illegal     
        /// </summary>
        private void AssertServerLevelAndEditionForMenuItem(IManagerMenuItem menuItem, ServerLevel somLevel, ServerEdition somEdition)
        {
            // The comparison relies on enum order. If the server call fails, it returns Undefined,
            // and any item requiring more than that is refused.
            if(menuItem.ServerLevel > somLevel || menuItem.ServerEdition > somEdition)
            {
                //error message assuming the language will not contain any token for this
                string errMessage = System.Web.HttpContext.GetGlobalResourceObject ("ManagerResources", "InsufficientLicenseLevelMsg") as string;
                //use string.Format instead of IManagerApplication.FormatString because this does not use cached language dictionary
                string errToThrow = string.Format (errMessage, Enum.GetName (typeof (ServerEdition), somEdition), Enum.GetName (typeof (ServerLevel), somLevel));
                throw new InsufficientLicenseLevelException (errToThrow);    
            }         
        }
        #endregion
    }
}
