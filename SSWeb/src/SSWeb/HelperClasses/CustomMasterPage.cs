#region Using Directives

using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using EvbeDex.Common;
using EvbeDex;
using System.Reflection;
using SmarterStats.Config;

#endregion

namespace SSWeb.HelperClasses
{
    /// <summary>
    /// Base class used to house common master page functionality
    /// </summary>
    public class CustomMasterPage : System.Web.UI.MasterPage
    {
        private CustomPage _cpCache = null;
        #region Localized text properties

        /// <summary>
        /// OnInit
        /// </summary>
        /// <param name="e">EventArgs</param>
        override protected void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        public string PageID
        {
            get
            {
                // Throws NullReferenceException when the content page does not derive from
                // CustomPage.
                return (Page as CustomPage).GetPageID();
            }
        }
        public string CurrentSection
        {
            get
            {
                return EvbeDex.Web.NavigationSection.GetCurrentSectionName(Session);
            }
        }

        /// <summary>
        /// Gets text direction class for right to left languages
        /// </summary>
        /// <returns>Empty string for Left to Right; ".RTL" for Right to left</returns>
        public string TextDirectionClass
        {
            get { return ""; }
        }

        /// <summary>
        /// Gets text direction for right to left languages
        /// </summary>
        /// <returns>"ltr" for Left to Right; "rtl" for Right to left</returns>
        public string TextDirection
        {
            get { return "ltr"; }
        }

        /// <summary>
        /// Gets extra help id for the extra help button.
        /// </summary>
        public string ExtraHelpID
        {
            get
            {
                return (Page as CustomPage).ExtraHelpID; // breaks on pages where the type isn't CustomPage but has an extra help button
            }
        }

        /// <summary>
        /// Returns a reference to the current Statistics Cashbox page
        /// </summary>
        /// <returns>Reference to the current Stats Page</returns>
        public CustomPage ParentPage
        {
            get
            {
                if (_cpCache != null) return _cpCache;
                CustomPage cp = null;
                // Walks up the Parent chain until a CustomPage is found. If none is found, the
                // result is null and it is not cached, so the next call walks the chain again.
                Control c = this;
                while (!(c is CustomPage) && c != null)
                {
                    c = c.Parent;
                    if (c is CustomPage) cp = (CustomPage)c;
                }
                _cpCache = cp;
                return cp;
            }
        }

        /// <summary>
        /// Gets 'global specific' item from the resource database
        /// </summary>
        /// <param name="ID">Resource name</param>
        /// <returns>Text localized to selected language</returns>
        public string GlobalString(string ID)
        {
            return ResourceManager.GetGlobalResourceString(ID);
        }

        /// <summary>
        /// Gets 'page specific' item from the resource database
        /// </summary>
        /// <param name="ID">Resource name</param>
        /// <returns>Text localized to selected language</returns>
        protected string GetPageResourceString(string ID)
        {
            string prefix = "SSWeb.";
            // The base type is used because the runtime type of the master is the generated
            // subclass. Keys take the form "TypeName_ID" with any "SSWeb." prefix removed.
            string pageName = this.GetType().BaseType.ToString();
            if (pageName.StartsWith(prefix))
                pageName = pageName.Substring(prefix.Length);
            return ResourceManager.GetGlobalResourceString(string.Format("{0}_{1}", pageName, ID), string.Format("{0}_", pageName));
        }

        #endregion

        #region Propterties and Calculated Fields

        /// <summary>
        /// Get the current copyright message
        /// </summary>
        public string Copyright
        {
            get
            {
                return ResourceManager.GetGlobalResourceString("@Copyright1") + " " + ResourceManager.GetGlobalResourceString("@Copyright2");

            }
        }

        public string ProductTitle
        {
            get
            {
                var ver = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(3); // x.x.x
                string ret = CustomStatsPage.ApplicationFriendlyName;
                return ret;
            }
        }
        #endregion

        #region skin blackberry removal

        protected override void Render(HtmlTextWriter writer)
        {
            // this should fix the problem caused by the BlackBerry skin being present on pages even when not selected.
            
            string theme = Page.Theme.ToLowerInvariant();
            // Walks backwards so RemoveAt does not shift the links that have not been checked yet.
            for (int i = Page.Header.Controls.Count - 1; i >= 0; i--)
                if (Page.Header.Controls[i] is System.Web.UI.HtmlControls.HtmlLink)
                {
                    System.Web.UI.HtmlControls.HtmlLink link = (System.Web.UI.HtmlControls.HtmlLink)Page.Header.Controls[i];
                    string href = link.Href.ToLowerInvariant();
                    // Removes the current theme's control stylesheets except the editor and spell
                    // ones. The match is on lower-cased href text, so any link path containing
                    // these segments is affected.
                    if (href.Contains("/app_themes/" + theme + "/controls/") && !href.Contains("/app_themes/" + theme + "/controls/editor/") && !href.Contains("/app_themes/" + theme + "/controls/spell/"))
                        Page.Header.Controls.RemoveAt(i);
                }

            base.Render(writer);

        }

        #endregion
    }
}
