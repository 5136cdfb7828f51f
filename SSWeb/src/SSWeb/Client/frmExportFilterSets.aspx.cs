/*
 * Shows the current user's filter sets in a paged, sortable grid, with add, edit and delete
 * buttons also offered from a context menu on the grid. Every request rebuilds the grid through
 * GenerateGrid, which clones and sorts the user's filter sets, projects them into rows, recreates
 * the columns and binds one page. The sort string and the last page index are kept in session, so
 * they carry across postbacks and later visits in the same session. Sort and regenerate events
 * store the new value first and then rebuild. Delete removes each checked set by guid, saves the
 * user and rebuilds.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;

using Telerik.WebControls;

using EvbeDex.Web.Controls;
using EvbeDex.HyperControls;


namespace SSWeb.Client
{
    public class frmFilterSets : SSWeb.HelperClasses.CustomPage
    {
        protected ButtonBarIcon btnAdd;
        protected ButtonBarEditIcon btnEdit;
        protected ButtonBarDeleteIcon btnDelete;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected HyperContextMenu HyperContextMenu1;
        protected EvbeDex.HyperControls.HyperGrid HyperGrid1;
        protected System.Web.UI.UpdatePanel UpdatePanel2;
        protected EvbeDex.HyperControls.HyperPager HyperPager1;

        /// <summary>
        /// Tracks the last page number in the server session for the filter sets
        /// </summary>
        private int SavedPageNum
        {
            // With nothing stored yet, the pager starts at index 0, the first page; the session
            // key holds no user or site id.
            get
            {
                if (Session["LastServerSavedPageNum"] != null)
                    return (int)Session["LastServerSavedPageNum"];

                return 0;
            }
            set
            {
                Session["LastServerSavedPageNum"] = value;
            }
        }
        public string SortString
        {
            // Falls back to ascending by name when the session holds no value or a non-string one;
            // the value must use the "Field asc" or "Field desc" form that GetFilterSetsSorted
            // parses.
            get { return (Session["FilterSetSortString"] as string ?? "NameLink asc"); }
            set { Session["FilterSetSortString"] = value; }
        }



        /// <summary>
        /// Handlers are attached before the load and postback events are raised, so button clicks
        /// and grid events on a postback reach them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Handlers
            Load += new EventHandler(Page_Load);
            btnDelete.Click += new EventHandler(btnDelete_Click);
            HyperGrid1.SortChanged += new HyperGrid.SortChangedEventHandler(HyperGrid1_SortChanged);
            HyperGrid1.RegenerateGrid += new HyperGrid.RegenerateGridEventHandler(HyperGrid1_RegenerateGrid);
            btnAdd.Click += new EventHandler(btnAdd_Click);
            base.OnInit(e);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            ShowGridFooter = true;
            // Only the first request builds the context menu and restores the saved page; on
            // postbacks the pager keeps its own posted index.
            if (!IsPostBack)
            {
                HyperContextMenu1.CreateMenu(HyperGrid1, null, new object[] { btnAdd, btnEdit, btnDelete });
                HyperPager1.CurrentPageIndex = SavedPageNum;
            }
            // The grid is rebuilt on every request, so handlers that change data or sorting call
            // GenerateGrid again after this to show their result.
            GenerateGrid();
        }


        #region Post Handlers

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // Checked row values come from the checkbox column bound to SiteId, which holds each
            // filter set's guid.
            foreach (string row in HyperGrid1.CheckedRows)
                DeleteFilterSet(row);

            GenerateGrid();
        }

        void HyperGrid1_RegenerateGrid(object sender, EventArgs args)
        {
            // Save page number
            SavedPageNum = HyperPager1.CurrentPageIndex;
            GenerateGrid();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            Response.Redirect("~/Client/frmFilterSet.aspx");
        }

        #endregion
        #region Storage and Grid Functions

        void HyperGrid1_SortChanged(object sender, HyperGrid.SortChangedEventArgs args)
        {
            SortString = args.SortString;
            GenerateGrid();
        }

        /// <summary>
        /// Sort the FilterSets using the sort specified by the SortString
        /// </summary>
        private SmarterStats.Config.FilterSet[] GetFilterSetsSorted(SmarterStats.Config.FilterSet[] filterSets)
        {
            // Example: "Filters DESC" becomes ["filters", "desc"], so field is "filters" and asc
            // is false; "NameLink" alone, or any form with other than exactly two tokens, sorts
            // ascending.
            string[] split = SortString.Trim().ToLowerInvariant().Split(new char[] { ' ' });
            string field = split[0];
            bool asc = (split.Length != 2 || split[1] != "desc");

            switch (field.Trim().ToLowerInvariant())
            {
                case "namelink":
                    if (asc)
                        return filterSets.OrderBy(f => f.name).ToArray();
                    else
                        return filterSets.OrderByDescending(f => f.name).ToArray();

                case "filters":
                    if (asc)
                        return filterSets.OrderBy(f => f.size).ToArray();
                    else
                        return filterSets.OrderByDescending(f => f.size).ToArray();

                // An unknown field falls back to ascending by name, whatever direction was asked
                // for.
                default:
                    return filterSets.OrderBy(f => f.name).ToArray();
            }
        }

        /// <summary>
        /// Generates the main grid of all of the filter sets
        /// </summary>
        private void GenerateGrid()
        {
            // A RowsPerPage of 0 means not set and gives 20 rows per page.
            int pageSize = SmarterStats.Config.AppConfigFile.Settings.RowsPerPage == 0 ? 20 : SmarterStats.Config.AppConfigFile.Settings.RowsPerPage;

            string defaultFilterSetGuid = CurrentUser.DefaultFilterSetGuid;
            // Using a clone here because we don't want the actual sort order to change during 
            // each iteration of the GenerateGrid method while a background sort may be occurring
            SmarterStats.Config.FilterSet[] filterSets = (SmarterStats.Config.FilterSet[])CurrentUser.filterSets.Clone();
            filterSets = GetFilterSetsSorted(filterSets);
            foreach (SmarterStats.Config.FilterSet filterSet in filterSets)
                filterSet.GetFilterString();

            {
                var qFrm = from f in filterSets
                           select new
                           {
                               // Only the user's default filter set gets the open status icon; the
                               // image column prefixes this name with the skin's 16x16 folder.
                               imgLink = ((f.guid == defaultFilterSetGuid ? "openstatus.gif" : "closedstatus.gif")),
                               Filters = f.size,
                               NameLink = f.name,
                               SiteId = f.guid,
                               editurl = string.Format("frmFilterSet.aspx?edit={0}", f.guid)
                           };
                
                SetupHyperGrid();
                // Binds just the page the pager points at, pageSize rows at a time, from the
                // sorted projection.
                HyperGridHelper.DataBindToLinq(HyperGrid1, HyperPager1, pageSize, qFrm);

            }
        }
        private void SetupHyperGrid()
        {
            // SetupHyperGrid runs on every GenerateGrid, so columns are cleared first or they
            // would pile up on each rebuild.
            HyperGrid1.Columns.Clear();

            string sortdown = SkinImages + "Misc/down.gif";
            string sortup = SkinImages + "Misc/up.gif";

            HyperGrid1.SortDownImg = sortdown;
            HyperGrid1.SortUpImg = sortup;

            // Passing the current sort lets the grid show the up or down arrow on the sorted
            // column.
            HyperGrid1.SortString = SortString;


            HGUrlColumn editcol = new HGUrlColumn("editURL");
            HyperGrid1.Columns.Add(editcol);
            HyperGrid1.DoubleClickUrlColumn = editcol;
            // The checkbox column's values are the guids that btnDelete_Click reads back from
            // CheckedRows.
            HyperGrid1.Columns.Add(new HGCheckBoxColumn("SiteId"));
            HGImageColumn hic = HyperGrid1.AddColumn(new HGImageColumn("imgLink", this.SkinImages + "16x16/{0}"));
            hic.CssClass = "SmallImage";

            HGDataColumn hdc = HyperGrid1.AddColumn(new HGDataColumn("NameLink", GlobalString("@Name")));
            // These sort strings are what SortChanged hands back, and they match the fields
            // GetFilterSetsSorted recognises.
            hdc.EnableSorting("NameLink asc", "NameLink desc");

            hdc = HyperGrid1.AddColumn(new HGDataColumn("Filters", PageString("Filters")));
            hdc.EnableSorting("Filters asc", "Filters desc");
        }

        /// <summary>
        /// Rebuilds the array without every entry whose guid matches and saves the user at once; an
        /// unknown guid leaves the list as it was but still saves.
        /// </summary>
        private void DeleteFilterSet(string guid)
        {
            ArrayList newProfiles = new ArrayList();
            foreach (SmarterStats.Config.FilterSet oldProfile in CurrentUser.filterSets)
            {
                if (oldProfile.guid != guid)
                    newProfiles.Add(oldProfile);
            }
            CurrentUser.filterSets = (SmarterStats.Config.FilterSet[])newProfiles.ToArray(typeof(SmarterStats.Config.FilterSet));
            CurrentUser.Save();
        }
        #endregion
    }
}
