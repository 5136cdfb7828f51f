using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.WebControls;

using EvbeDex.Common;
namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// Control that displays standard header actions (user name, log out, help) for the application.
    /// </summary>
    [DefaultProperty("Text"), ToolboxData("<{0}:HeaderActions runat=server></{0}:HeaderActions>")]
    public class HeaderActions : WebControl
    {
        #region Properties
        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string UserName
        {
            get
            {
                // An unset value reads back as an empty string, never null, so RenderContents can
                // compare it with "".
                string s = (string)ViewState["UserName"];
                if (s != null)
                    return s;
                return string.Empty;
            }

            set
            {
                ViewState["UserName"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the log out URL.
        /// </summary>
        /// <value>The log out URL.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string LogoutURL
        {
            get
            {
                string s = (string)ViewState["LogoutURL"];
                if (s != null)
                    return s;
                return string.Empty;
            }
            set
            {
                ViewState["LogoutURL"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the target for the log out URL.
        /// </summary>
        /// <value>The log out target.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string LogoutTarget
        {
            get
            {
                string s = (string)ViewState["LogoutTarget"];
                if (s != null)
                    return s;
                // An unset target defaults to _self. Only an explicit empty string removes the
                // target attribute in RenderContents.
                return "_self";
            }
            set
            {
                ViewState["LogoutTarget"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the help URL.
        /// </summary>
        /// <value>The help URL.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string HelpURL
        {
            get
            {
                string s = (string)ViewState["HelpURL"];
                if (s != null)
                    return s;
                return string.Empty;
            }

            set
            {
                ViewState["HelpURL"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the alerts URL.
        /// </summary>
        /// <value>The alerts URL.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string AlertsURL
        {
            get
            {
                string s = (string)ViewState["AlertsURL"];
                if (s != null)
                    return s;
                return string.Empty;
            }
            set
            {
                ViewState["AlertsURL"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the alerts count.
        /// </summary>
        /// <value>The alerts count.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string AlertsCount
        {
            get
            {
                string s = (string)ViewState["AlertsCount"];
                if (s != null)
                    return s;
                return string.Empty;
            }
            set
            {
                ViewState["AlertsCount"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show alerts.
        /// </summary>
        /// <value><c>true</c> if [show alerts]; otherwise, <c>false</c>.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool ShowAlerts
        {
            get
            {
                // An unset flag reads as false, and the null check avoids unboxing a missing
                // value.
                return (ViewState["ShowAlerts"] != null && (bool)ViewState["ShowAlerts"]);
            }
            set
            {
                ViewState["ShowAlerts"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the portal URL.
        /// </summary>
        /// <value>The portal URL.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string PortalURL
        {
            get
            {
                string s = (string)ViewState["PortalURL"];
                if (s != null)
                    return s;
                return string.Empty;
            }
            set
            {
                ViewState["PortalURL"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the target of the portal URL.
        /// </summary>
        /// <value>The portal target.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public string PortalTarget
        {
            get
            {
                string s = (string)ViewState["PortalTarget"];
                if (s != null)
                    return s;
                // Same default as LogoutTarget: unset gives _self, and an explicit empty string
                // gives no target attribute.
                return "_self";
            }
            set
            {
                ViewState["PortalTarget"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the portal link.
        /// </summary>
        /// <value><c>true</c> if [show portal link]; otherwise, <c>false</c>.</value>
        [Bindable(true), Category("Appearance"), DefaultValue(""), Localizable(true)]
        public bool ShowPortalLink
        {
            get
            {
                return (ViewState["ShowPortalLink"] != null && (bool)ViewState["ShowPortalLink"]);
            }
            set
            {
                ViewState["ShowPortalLink"] = value;
            }
        }
        #endregion

        /// <summary>
        /// Writes, in order: user name, optional alerts link, optional portal link, log out, help.
        /// Each is followed by " | " except help, which comes last.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter output)
        {
            string helpUrl = HelpURL;
            string helpTarget = "";
            // With no HelpURL, the link calls the client function ShowHelpRadWindow, which the
            // page must define. Only a real URL opens in a new window.
            if (helpUrl == "")
            {
                helpUrl = "javascript:ShowHelpRadWindow()"; 
            }
            else
                helpTarget = " target=\"_blank\" ";

            string logoutUrl = LogoutURL;
            if (logoutUrl == "")
            {
                // With no LogoutURL, the link calls the client function ShowLogoutRadWindow. The
                // logout target below is still added to this javascript: link.
                logoutUrl = "javascript:ShowLogoutRadWindow()"; 
            }

            string logoutTarget = "";
            // The attribute carries a leading and trailing space so it can follow the href's
            // closing quote directly. For example, "_top" gives ` target="_top" `.
            if (LogoutTarget != "")
                logoutTarget = " target=\"" + LogoutTarget + "\" ";
            string portalTarget = "";
            if (PortalTarget != "")
                portalTarget = " target=\"" + PortalTarget + "\" ";

            output.Write("<span class=\"HeaderUserName\">{0}</span> | ", UserName);
            if (ShowAlerts)
            {
                // The count appears in parentheses only when set. A count of "3" gives the
                // Reminders label followed by "(3)", and an empty count leaves the label alone.
                output.Write("<span class=\"HeaderAlerts\"><a id=\"HeaderAlertsLink\" href=\"{0}\">{1}{2}</a></span> | ", AlertsURL, ResourceManager.GetGlobalResourceString("@Reminders"), (String.IsNullOrEmpty(AlertsCount) ? "" : "(" + AlertsCount + ")"));
            }
            if (ShowPortalLink)
            {
                // Placeholder {2} (target) sits inside the tag after href, while {1} (label) is
                // the link text. The log out and help links below follow the same order.
                output.Write("<span class=\"HeaderPortalLink\"><a href=\"{0}\"{2}>{1}</a></span> | ", PortalURL, ResourceManager.GetGlobalResourceString("@Portal"), portalTarget);
            }
            output.Write("<span class=\"HeaderLogOut\"><a href=\"{0}\"{2}>{1}</a></span> | ", logoutUrl, ResourceManager.GetGlobalResourceString("@LogOut"), logoutTarget);
            output.Write("<span class=\"HeaderHelp\"><a href=\"{0}\"{2}>{1}</a></span>", helpUrl, ResourceManager.GetGlobalResourceString("@Help"), helpTarget);
        }
    }
}
