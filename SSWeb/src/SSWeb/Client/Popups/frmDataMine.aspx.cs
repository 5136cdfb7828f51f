/*
 * Popup page that lets the user pick one interactive report from a fixed list and, when the button
 * is clicked, passes the chosen report key and the request's file query value to client-side
 * script. The list is filled only on the first load, and later postbacks rely on the control's
 * retained items and selection. No report data is queried on the server. The work is handed to the
 * client-side GetReportDataMine function through a registered startup script.
 */
namespace SSWeb.Client.Popups
{
    #region using
    using System;
    using System.Web.Script.Serialization;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using EvbeDex.Common;
    using EvbeDex.Web;
    using EvbeDex.Web.Controls;
    using SSWeb.HelperClasses;
    using SmarterStats.Config;
    using SmarterStats.Data;
    using SmarterStats.Interface;
    #endregion

    /// <summary>
    /// Page to show some more details
    /// </summary>
    public class frmDataMine : CustomPage
    {
        protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnGetReport;
        protected System.Web.UI.WebControls.DropDownList lstInteractiveReports;

        #region events

        /// <summary>
        /// Called when initializing the page
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Both handlers are attached before base.OnInit runs, so they are in place when the
            // page raises Load and later processes the button's postback event.
            Load += new EventHandler(this.Page_Load);
            this.btnGetReport.Click += new EventHandler(btnGetReport_Click);
            base.OnInit(e);
        }

        /// <summary>
        /// Called when getting the report from the current file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetReport_Click(object sender, EventArgs e)
        {
            // Show the report
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // A missing file parameter becomes an empty string, so the script call always receives
            // two string arguments.
            string file = Request.QueryString["file"] ?? "";
            string report = this.lstInteractiveReports.SelectedValue ?? "";
            // JavaScriptSerializer turns each value into a quoted, escaped JavaScript string
            // literal, so quotes or backslashes in the file name or report key stay inside their
            // argument. The ShowReprocess key names the registration, so registering it again in
            // the same request adds no second copy.
            ScriptManager.RegisterStartupScript(Page, GetType(), "ShowReprocess",
                "GetReportDataMine(" + serializer.Serialize(file) + "," + serializer.Serialize(report) + ");", true);
        }

        /// <summary>
        /// Called when the page loads
        /// </summary>
        /// <param name="sender">Page that holds the event</param>
        /// <param name="e">Arguments associated with the call</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Filling the list only on the first request keeps postbacks from appending a second
            // copy of every item.
            if (!IsPostBack)
            {
                FillInteractiveReportsList();
            }
        }

        /// <summary>
        /// Fills the list with the interactive reports
        /// </summary>
        private void FillInteractiveReportsList()
        {
            // Add the list items
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_DailyActivity"), "INT_DailyActivity"));
            // Display text comes from global resource strings. The INT_ value is what
            // btnGetReport_Click sends to the script. The first item added is the default
            // selection.
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_DirectReferrers"), "INT_DirectReferrers"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_InitialReferrers"), "INT_InitialReferrers"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_IPBandwidth"), "INT_IPBandwidth"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_EntryPages"), "INT_EntryPages"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_ExitPages"), "INT_ExitPages"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_VisitsBeforeHit"), "INT_VisitsBeforeHit"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_QueryStrings"), "INT_QueryStrings"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_QueryItems"), "INT_QueryItems"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_TopIPsByFile"), "INT_TopIPsByFile"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_TopPathsByVisitorsToPage"), "INT_TopPathsByVisitorsToPage"));
            this.lstInteractiveReports.Items.Add(new ListItem(this.GlobalString("@InteractiveQuestions_GeoGraphicsByFile"), "INT_GeographicsByFile"));
        }

        #endregion
    }
}
