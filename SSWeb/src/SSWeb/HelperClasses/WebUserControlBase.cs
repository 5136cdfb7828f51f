/*
 * Base class for user controls that adds a lazily loaded current user and lookups of localized
 * strings keyed by the control's class name.
 */
using System;
using System.Configuration;
using System.Data.SqlTypes;
using System.Web;
using System.Security.Principal;
using System.Security.Policy;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using EvbeDex.Common;
using SmarterStats;

namespace SSWeb.HelperClasses
{
	public class WebUserControlBase : System.Web.UI.UserControl
	{
        protected SmarterStats.Config.ConfigUser _currentUser = null;
        protected SmarterStats.Config.ConfigUser CurrentUser
        {
            get
            {
                // The user is loaded once per control instance on first access, from the active
                // account's site ID and username and whether the session is impersonating.
                if (_currentUser == null)
                {
                    SmarterStats.Config.ConfigSettings cnf = SmarterStats.Config.AppConfigFile.Settings;
                    Authentication au = Authentication.ActiveAccount;
                    _currentUser = SmarterStats.Config.ConfigUser.GetOne(au.SiteID, au.Username, Authentication.IsImpersonating);
                }
                return _currentUser;
            }
        }

        #region ResourceManager Functions

		protected string GlobalString(string ID)
		{
			return EvbeDex.Common.ResourceManager.GetGlobalResourceString(ID); // Global Resources
		}

		protected string PageString(string ID)
		{
			// Automatically chooses the Page Resource for the Page that it is currently on
			return GetResourceString(ID);
		}

		protected string GetResourceString(string ID)
		{
			string fullName = "SSWeb.";
			// BaseType is used because a control loaded from markup runs as a generated subclass
			// of its code-behind class. For SSWeb.UserControls.PanelBarTemplates.ReportOptions and
			// ID Title, the key becomes UserControls.PanelBarTemplates.ReportOptions_Title.
			string classname = this.GetType().BaseType.ToString();

			if (classname.StartsWith(fullName))
				classname = classname.Substring(fullName.Length);

			return EvbeDex.Common.ResourceManager.GetGlobalResourceString(classname + "_" + ID, classname + "_");
		}
        #endregion
	}
}
