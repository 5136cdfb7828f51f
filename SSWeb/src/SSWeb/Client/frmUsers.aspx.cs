/*
 * Lists the users of the active account's site in a paged, sortable, searchable grid and lets an
 * admin delete checked users. Sort order, search text and page index are kept in session state, so
 * they are restored when the page is opened again. Each event handler updates that state and then
 * calls GenerateGrid. GenerateGrid loads the site's users, filters them by the search text, sorts
 * them, shapes them into rows and binds those rows to the grid and pager. Accounts that are not
 * admins are redirected away on every load.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using EvbeDex.Web.Controls;
using EvbeDex.HyperControls;

using SmarterStats;
using SmarterStats.Config;

using Telerik.WebControls;

namespace SSWeb.Client
{
	/// <summary>
	/// Shows a list of users for the current account
	/// </summary>
	public class frmUsers : HelperClasses.CustomPage
	{
		#region Properties
		/// <summary>
		/// The String by which the list of users is sorted
		/// </summary>
		public string SortString
		{
			// Falls back to "name asc" when the session holds nothing or holds a non-string.
			// GetUsersSorted splits this value on a space into a key and a direction.
			get { return (Session["UserSortString"] as string) ?? "name asc"; }
			set { Session["UserSortString"] = value; }
		}
		/// <summary>
		/// The last used search field
		/// </summary>
		private String SearchString
		{
			get
			{
				if (Session["LastUserSearchString"] != null) return (string)Session["LastUserSearchString"];
				return string.Empty;
			}
			set { Session["LastUserSearchString"] = value; }
		}
		/// <summary>
		/// The last page number selected
		/// </summary>
		private int SavedPageNum
		{
			get
			{
				// The cast expects an int, which is the only type the setter stores.
				if (Session["LastUserSavedPageNum"] != null) return (int)Session["LastUserSavedPageNum"];
				return 0;
			}
			set { Session["LastUserSavedPageNum"] = value; }
		}
		#endregion

		#region Controls
		protected ButtonBarIcon		btnAdd;
		protected ButtonBarEditIcon	btnEdit;
        protected ButtonBarDeleteIcon btnDelete;
		protected ButtonBarIcon		btnShowHideSearchBar;
		protected GlobalizedLabel	lblSearch;
		protected TextBox			txtSearchString;
		protected ButtonBarIcon		btnGo;
		protected ButtonBarIcon		btnClear;

		protected HyperContextMenu	HyperContextMenu1;
		protected UpdatePanel		UpdatePanel1;
		protected HyperGrid			HyperGrid1;
		protected UpdatePanel		UpdatePanel2;
		protected HyperPager		HyperPager1;
		protected UpdatePanel		UpdatePanel3;
		protected Label				CounterLabel;
		#endregion

		#region OnInit
		protected override void OnInit(EventArgs e)
		{
			HyperGrid1.RegenerateGrid += new HyperGrid.RegenerateGridEventHandler(HyperGrid1_RegenerateGrid);
			HyperGrid1.SortChanged += new HyperGrid.SortChangedEventHandler(HyperGrid1_SortChanged);
			btnClear.Click += new EventHandler(btnClear_Click);
			btnGo.Click += new EventHandler(btnGo_Click);
			btnDelete.Click += new EventHandler(btnDelete_Click);
			Load += new EventHandler(Page_Load);
			base.OnInit(e);
		}
		#endregion

		#region Page event handlers
		protected void Page_Load(object sender, EventArgs e)
		{
			if (HelperClasses.Authentication.ActiveAccount.SecurityLevel != EvbeDex.Web.AuthenticationSecurityLevel.Admin)
				Response.Redirect("frmCustomerWelcome.aspx");

			// Pressing Enter in the search box posts back as btnGo would, through the client-side
			// EnterHandler function.
			txtSearchString.Attributes.Add("OnKeyPress",
				"return EnterHandler(event, function(){" + ClientScript.GetPostBackEventReference(btnGo, "") + "});");

			HyperContextMenu1.CreateMenu(HyperGrid1, null, btnEdit, btnDelete);
			ShowGridFooter = true;

			// Only a first load restores the saved search text and page. On postbacks the grid is
			// rebuilt by whichever handler fires.
			if (!IsPostBack)
			{
				txtSearchString.Text   = SearchString;
				HyperPager1.CurrentPageIndex = SavedPageNum;
				GenerateGrid();
			}

			// A postback whose event target is the form id "ctl00_SPH_btnGo" also runs the search
			// from here.
			if (Request.Form["__EVENTTARGET"] == "ctl00_SPH_btnGo") btnGo_Click(null, null);
		}

		private void HyperGrid1_SortChanged(object sender, HyperGrid.SortChangedEventArgs args)
		{
			SortString = args.SortString;
			GenerateGrid();
		}

		private void HyperGrid1_RegenerateGrid(object sender, EventArgs args)
		{
			// Saving the pager's index lets the next first load reopen the same page.
			SavedPageNum = HyperPager1.CurrentPageIndex;
			GenerateGrid();
		}

		private void btnClear_Click(object sender, EventArgs e)
		{
			SearchString = string.Empty;
			// Resets to the first page, because the unfiltered list may have a different page
			// count.
			SavedPageNum = 0; HyperPager1.CurrentPageIndex  = 0;
			GenerateGrid();
		}

		private void btnGo_Click(object sender, EventArgs e)
		{
			SearchString = txtSearchString.Text.Trim();
			SavedPageNum = 0; HyperPager1.CurrentPageIndex  = 0;
			GenerateGrid();
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			HelperClasses.Authentication authCurrent = HelperClasses.Authentication.ActiveAccount;

			// CheckedRows holds the "name" values of the checkbox column. The site owner and the
			// current user are skipped with a failure message, and a later refusal replaces an
			// earlier one. Every other checked user is deleted.
			foreach (string username in HyperGrid1.CheckedRows)
			{
				ConfigUser confUser = ConfigUser.GetOne(authCurrent.SiteID, username, false);

				if (confUser.IsSiteOwner)
				{
					ResultFailure = PageString("ErrorCannotDeletePrimaryAdmin");
					continue;
				}
				else if (confUser.UserName == authCurrent.Username && confUser.SiteID == authCurrent.SiteID)
				{
					ResultFailure = PageString("ErrorCannotDeleteCurrent");
					continue;
				}
				ConfigUser.Delete(authCurrent.SiteID, username);
			}

			GenerateGrid();
		}
		#endregion

		#region GenerateGrid
		private int pageSize = 25;
		private void GenerateGrid()
		{
			try
			{
				HelperClasses.Authentication authCurrent = HelperClasses.Authentication.ActiveAccount;
				// Pipeline: all users of the site, then the search filter, then the sort, then
				// projection to grid rows.
				ConfigUser[] users = ConfigUser.GetAllForSite(authCurrent.SiteID);
				users = SearchFilter(users);
				users = GetUsersSorted(users);

				// Convert to LINQ
				var linq = from u in users
						   select new
						   {
							   img = GetUsersRoleImage(u),
							   name = u.UserName,
							   role = GetUsersRoleText(u),
							   editURL = GetUsersEditUrl(u)
						   };

				SetupHyperGrid();
				// Paging over the whole projected list is left to the helper, using pageSize rows
				// per page.
				HyperGridHelper.DataBindToLinq(HyperGrid1, HyperPager1, pageSize, linq);
			}
			catch { } //probably a failed login when trying to use the grid. Simply doesn't show anything
		}

		private ConfigUser[] GetUsersSorted(ConfigUser[] users)
		{
			string[] sortParams = SortString.Trim().ToLowerInvariant().Split(' ');
			string sortKey = sortParams[0];
			// Examples: "role desc" gives key "role", descending; " Role DESC " becomes the same
			// after trimming and lowering; "name" alone gives ascending. An unknown key falls back
			// to ascending by name.
			bool asc = sortParams.Length != 2 || sortParams[1] != "desc";

			switch (sortKey)
			{
				case "name": return asc ? users.OrderBy(u => u.UserName).ToArray() : users.OrderByDescending(u => u.UserName).ToArray();
				// Role sorting compares the localized role text, so the order follows the page's
				// language strings.
				case "role": return asc ? users.OrderBy(u => GetUsersRoleText(u)).ToArray() : users.OrderByDescending(u => GetUsersRoleText(u)).ToArray();
				default: return users.OrderBy(u => u.UserName).ToArray();
			}
		}

		private string GetUsersRoleText(ConfigUser user)
		{
			if (user.IsSiteOwner) return PageString("Role_PrimaryAdmin");
			else if (user.SecurityLevel.ToLowerInvariant() == "admin") return GlobalString("@Administrator");
			else return PageString("Role_User");
		}
		private string GetUsersRoleImage(ConfigUser user)
		{
			// Site owners and users whose level is "admin" in any letter case get the admin icon.
			if (user.IsSiteOwner || user.SecurityLevel.ToLowerInvariant() == "admin") return "admin.gif";
			else return "user.gif";
		}

		private string GetUsersEditUrl(ConfigUser user)
		{
			// UrlEncode keeps names containing characters such as & or spaces intact in the query
			// string.
			return String.Format("frmUser.aspx?username={0}", HttpUtility.UrlEncode(user.UserName));
		}


		private ConfigUser[] SearchFilter(ConfigUser[] users)
		{
			if (string.IsNullOrEmpty(SearchString)) return users;

			// This is a case-sensitive substring match: "ad" matches "radmin" but not "Admin".
			var users_reg = from u in users
							 where u.UserName.IndexOf(SearchString, StringComparison.InvariantCulture) != -1
							 select u;

			return users_reg.ToArray();
		}
		#endregion

		#region SetupHyperGrid
		private void SetupHyperGrid()
		{
			HyperGrid1.SortDownImg = SkinImages + "Misc/down.gif";
			HyperGrid1.SortUpImg   = SkinImages + "Misc/up.gif";
			HyperGrid1.SortString  = SortString;

			// Setup runs on every regeneration, so the columns are cleared first to avoid
			// duplicates.
			HyperGrid1.Columns.Clear();

			// The checkbox column is keyed by "name", which makes CheckedRows return usernames for
			// btnDelete_Click.
			HyperGrid1.Columns.Add(new HGCheckBoxColumn("name"));
			HyperGrid1.AddColumn(new HGImageColumn("img", SkinImages + "16x16/{0}")).CssClass = "SmallImage";
			HyperGrid1.AddColumn(new HGDataColumn("name", GlobalString("@UserName")))
				.EnableSorting("name asc", "name desc");
			HyperGrid1.AddColumn(new HGDataColumn("role", PageString("Role")))
				.EnableSorting("role asc", "role desc");

			HGUrlColumn urlCol = new HGUrlColumn("editURL");
			HyperGrid1.Columns.Add(urlCol);

			// Double-clicking a row opens its edit URL, and the Delete key runs the delete
			// button's client command.
			HyperGrid1.DoubleClickUrlColumn = urlCol;
			HyperGrid1.DeleteKeyCallback = btnDelete.GetJavascriptCommand();
		}
		#endregion
	}
}
