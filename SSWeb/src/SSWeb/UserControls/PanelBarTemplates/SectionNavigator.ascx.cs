/*
 * Builds the navigation tree for the current section on every page load. It loads the section's
 * XML file into the tree, restores saved node state, expands the node for the current page and
 * sets up frame URLs and app-specific settings. It then prunes hidden nodes and assigns default
 * icons, and finally applies the saved toggle state under the "SN" key.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.WebControls;
using EvbeDex.Web;
using System.IO;
using SSWeb.HelperClasses.Skinning;

namespace SSWeb.UserControls.PanelBarTemplates
{
    public class SectionNavigator : SmarterPanelItem
    {
        protected RadTreeView Nav;

        #region Page_Load
        /// <summary>
        /// Runs on postbacks too, so the tree is rebuilt from the XML file on every request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            UpdateNav();           
        }
        #endregion

        #region UpdateNav
        public void UpdateNav()
        {
            // The file name comes from the section stored in session, e.g. a section named Reports
            // loads ~/App_Data/Navigation/Reports.xml.
            string path = string.Format("~/App_Data/Navigation/{0}.xml", EvbeDex.Web.NavigationSection.GetCurrentSectionName(Session));
            Nav.LoadContentFile(path);
            RadHelperStats.LoadSavedNodes(Nav, this.Page as SSWeb.HelperClasses.CustomPage); 
            RadTreeNode temp;
            RadHelper.FindAndExpandCurrentNode(Nav.Nodes, this.PageURL, out temp);
            RadHelper.SetupURLsForFrame(Nav.Nodes);
            RadHelperStats.Setup(Nav, this.Page);
            // Runs after the setup calls, so nodes they hide are removed and URLs they set are
            // left alone.
            RecursiveSetImages(Nav.Nodes);

            RadHelper.PerformTreeToggle(Nav, Session, "SN");
        }
        #endregion

        #region RecursiveSetImages
        /// <summary>
        /// Removes invisible nodes together with their children. A visible node with children gets
        /// "folder.gif" if it has no image, and a leaf gets "Journal.gif".
        /// </summary>
        protected void RecursiveSetImages(RadTreeNodeCollection rtnc)
        {
            //can't remove in foreach loop so need to copy to array
            ArrayList arr = new ArrayList(rtnc);
            // The loop walks the copy while removing from the live collection, which avoids
            // changing the collection during enumeration.
            foreach (RadTreeNode rtn in arr)
            {
                if (!rtn.Visible)
                {
                    rtnc.Remove(rtn);
                }
                else
                {
                    if (rtn.Nodes.Count > 0)
                    {
                        if (string.IsNullOrEmpty(rtn.ImageUrl))
                        {
                            rtn.ImageUrl = "folder.gif";
                        }
                        RecursiveSetImages(rtn.Nodes);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(rtn.ImageUrl))
                        {
                            rtn.ImageUrl = "Journal.gif";
                        }
                    }
                    // Applies to both stored and default images, e.g. "~/img/tree/a.gif" becomes
                    // "a.gif".
                    rtn.ImageUrl = Path.GetFileName(rtn.ImageUrl);
                }
            }
        }
        #endregion
    }
}
