/*
 * Confirmation popup for deleting one of the current user's favorite or custom reports, chosen by
 * the Type and ReportId query values. The first load looks the report up and shows either a
 * confirmation text or an error with the delete button hidden. The delete postback removes every
 * entry whose guid equals ReportId from the user's list, saves the user, and on success runs the
 * client function HandleDeletionSuccess. Failures are handed to ResultFailure instead.
 */
namespace SSWeb.Client.Popups
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using SmarterStats.Config;
    using EvbeDex.Web.Controls;
    using SSWeb.HelperClasses;

    /// <summary>
    /// Represents the popup window that asks a user to confirm the deletion of a report
    /// </summary>	
    public partial class frmDeleteConfirm : CustomPage
	{
        #region Properties and UI Items Getter

        /// <summary>
        /// Client-side script that posts back as if btnDelete had been clicked, for markup that
        /// triggers the deletion without the button itself.
        /// </summary>
        public string DeleteButtonPostbackScript
        {
            get { return ClientScript.GetPostBackEventReference(btnDelete, ""); }
        }

        #endregion

        #region Variable Storage and Methods

        private ReportTypes _reportType = ReportTypes.Unknown;
        private ReportTypes ReportType
        {
            get
            {
                // Parsed from the query string on first use, case-insensitively. Any other value,
                // or none, leaves Unknown, so the query is read again on each access and neither
                // initialization nor deletion touches a list.
                if (_reportType == ReportTypes.Unknown)
                {
                    string type = Request.QueryString["Type"] ?? "";
                    switch (type.ToLowerInvariant())
                    {
                        case "custom": _reportType = ReportTypes.Custom; break;
                        case "favorite": _reportType = ReportTypes.Favorite; break;
                    }
                }

                return _reportType;
            }
        }

        private string _reportId = "";
        private string ReportId
        {
            get
            {
                if (_reportId.Length == 0)
                {
                    // A missing ReportId becomes the literal text Unknown and is looked up like
                    // any other id.
                    _reportId = Request.QueryString["ReportId"] ?? "Unknown";
                }

                return _reportId;
            }
        }

        #endregion

        #region Page Events

        protected override void OnInit(EventArgs e)
        {
            // Handlers are wired here so they are attached before the load and click events fire.
            btnDelete.Click += new EventHandler(btnDelete_Click);
            Load += new EventHandler(Page_Load);
            base.OnInit(e);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            Title = GlobalString("@Message");
            PopupStyle = PopupType.Confirmation;

            // Only the first request fills the confirmation label and decides whether the delete
            // button shows.
            if (!IsPostBack)
            {
                // Set up intial page values
                if (ReportType == ReportTypes.Favorite)
                {
                    InitializeFavoriteReport();
                }
                else if (ReportType == ReportTypes.Custom)
                {
                    InitializeCustomReport();
                }
            }
        }

        #endregion

        #region Favorite Reports

        /// <summary>
        /// Initializes the page with favorite report values for the report to delete
        /// </summary>
        private void InitializeFavoriteReport()
        {
            FavoriteReportRequest report = GetFavoriteReport(ReportId);

            // The id is HTML-encoded before display because it comes straight from the query
            // string, and the delete button is hidden.
            if (report == null)
            {
                lblConfirm.Text = String.Format(PageString("Error_FavoriteReportDoesNotExist"), HttpUtility.HtmlEncode(this.ReportId));
                btnDelete.Visible = false;
                return;
            }

            lblConfirm.Text = String.Format(PageString("FavoriteDeleteConfirmation"), report.friendlyName);
        }

        #endregion

        #region Custom Reports

        /// <summary>
        /// Initializes the page with custom report values for the report to delete
        /// </summary>
        private void InitializeCustomReport()
        {
            CustomReport report = GetCustomReport(ReportId);

            if (report == null)
            {
                lblConfirm.Text = String.Format(PageString("Error_CustomReportDoesNotExist"), HttpUtility.HtmlEncode(this.ReportId));
                btnDelete.Visible = false;
                return;
            }

            lblConfirm.Text = String.Format(PageString("CustomDeleteConfirmation"), report.name);
        }

        #endregion

        #region General

        private void btnDelete_Click(object sender, EventArgs e)
        {
            bool success = false;
            string errorText = "";

            // With an Unknown type neither branch runs, so success stays false and the failure
            // text is empty.
            switch (ReportType)
            {
                case ReportTypes.Favorite: success = DeleteFavoriteReport(out errorText); break;
                case ReportTypes.Custom: success = DeleteCustomReport(out errorText); break;
            }

            if (!success)
            {
                this.ResultFailure = errorText;
                return;
            }

            // Call the HandleDeletionSuccess() script
            ScriptManager.RegisterStartupScript(this.Page, GetType(), "OkWindow", "HandleDeletionSuccess();", true);
        }

        private bool DeleteFavoriteReport(out string errorText)
        {
            errorText = "";

            try
            {
                // Works on a copy and builds a filtered list, so the user's stored list is
                // replaced only after a match is confirmed. Every entry sharing the guid is
                // dropped, duplicates included.
                List<FavoriteReportRequest> favorites = new List<FavoriteReportRequest>(CurrentUser.FavoriteReports);
                List<FavoriteReportRequest> newFavorites = new List<FavoriteReportRequest>();

                // Loop through all favorites, adding them to the list as long as they are not the
                // same as the report we are deleting
                foreach (FavoriteReportRequest favorite in favorites)
                {
                    if (favorite.guid != ReportId)
                    {
                        newFavorites.Add(favorite);
                    }
                }

                // Equal counts mean nothing matched, e.g. 4 favorites before and 4 after, which is
                // reported as a missing report and nothing is saved.
                if (favorites.Count == newFavorites.Count)
                {
                    errorText = String.Format(PageString("Error_FavoriteReportDoesNotExist"), ReportId);
                    return false;
                }

                CurrentUser.FavoriteReports = newFavorites;
                CurrentUser.Save();
            }
            catch
            {
                // Any exception from reading, assigning or saving becomes the generic
                // delete-failed text, and the exception itself is discarded.
                errorText = PageString("Error_DeleteFailed");
                return false;
            }

            return true;
        }

        private bool DeleteCustomReport(out string errorText)
        {
            errorText = "";

            try
            {
                // Same filter as for favorites, applied to custom reports: every report with a
                // matching guid is dropped, and an unchanged count means not found.
                List<CustomReport> customReports = new List<CustomReport>(CurrentUser.CustomReports);
                List<CustomReport> newCustomReports = new List<CustomReport>();

                // Loop through all custom reports, adding them to the list as long as they are not the
                // same as the report we are deleting
                foreach (CustomReport report in customReports)
                {
                    if (report.guid != ReportId)
                    {
                        newCustomReports.Add(report);
                    }
                }

                if (customReports.Count == newCustomReports.Count)
                {
                    errorText = String.Format(PageString("Error_CustomReportDoesNotExist"), ReportId);
                    return false;
                }

                CurrentUser.CustomReports = newCustomReports;
                CurrentUser.Save();
            }
            catch
            {
                errorText = PageString("Error_DeleteFailed");
                return false;
            }
          
            return true;
        }

        #endregion
    }
}
