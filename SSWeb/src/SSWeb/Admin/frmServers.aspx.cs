/*
 * Admin page that lists servers in a paged, sortable grid with a search box. The sort string,
 * search text and page index live in session state, so returning to the page restores the last
 * view. Every event handler first updates that state and then calls GenerateGrid. GenerateGrid
 * reloads all servers, filters them, sorts them, rebuilds the columns and binds one page of rows.
 * The license type decides whether the delete button, the add button and the Delete-key shortcut
 * are offered.
 */
namespace SSWeb.Admin
{
	using System;
	using System.Linq;
	using SmarterStats.Config;
	using EvbeDex.HyperControls;
	using SSWeb.HelperClasses;
	using SSWeb.HelperClasses.Licensing;

	public partial class frmServers : CustomPage
	{
		/// <summary>
		/// Kept in session under "ServerSortString" as "field direction", for example "ip desc". It
		/// falls back to "name asc" when unset, and GetServersSorted parses it.
		/// </summary>
		public string SortString
		{
			get { return Session["ServerSortString"] as string ?? "name asc"; }
			set { Session["ServerSortString"] = value; }
		}

		/// <summary>
		/// Defaults to an empty string when unset; an empty value means the grid is not filtered.
		/// </summary>
		private string SearchString
		{
			get
			{
				if (Session["LastServerSearchString"] != null)
					return (string)Session["LastServerSearchString"];
				return string.Empty;
			}
			set { Session["LastServerSearchString"] = value; }
		}

		/// <summary>
		/// The pager's page index, kept in session so it survives navigation; it defaults to 0, the
		/// first page.
		/// </summary>
		private int SavedPageNum
		{
			get
			{
				if (Session["LastServerSavedPageNum"] != null)
					return (int)Session["LastServerSavedPageNum"];
				return 0;
			}
			set { Session["LastServerSavedPageNum"] = value; }
		}

		private string SelectedServer
		{
			get { return (string)Session["SelectedServer"]; }
			set { Session["SelectedServer"] = value; }
		}

		protected override void OnInit(EventArgs e)
		{
			// Handlers are attached before the base init runs, so they are in place for the rest
			// of the page lifecycle.
			HyperGrid1.SortChanged += HyperGrid1_SortChanged;
			HyperGrid1.RegenerateGrid += HyperGrid1_RegenerateGrid;
			btnGo.Click += btnGo_Click;
			btnClear.Click += btnClear_Click;
			btnDelete.Click += btnDelete_Click;
			Load += Page_Load;
			base.OnInit(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Pressing Enter in the search box runs the same postback as clicking btnGo, through
			// the client-side EnterHandler function.
			txtSearchString.Attributes.Add("OnKeyPress", "return EnterHandler(event, function(){" + ClientScript.GetPostBackEventReference(btnGo, "") + "});");

			// The license counts as limited when the functionality is not Enterprise and the site
			// license count is not 1. In that case the context menu offers edit only, without
			// delete.
			bool limitedLicense = Licensing.Functionality != FunctionalityKeyType.Enterprise && Licensing.ProductLicense.SiteLicenses != 1;
			if (limitedLicense)
				HyperContextMenu1.CreateMenu(HyperGrid1, null, new object[] { btnEdit });
			else
				HyperContextMenu1.CreateMenu(HyperGrid1, null, new object[] { btnEdit, btnDelete });

			ShowSearchRow = ShowGridFooter = true;

			// Only on the first request are the saved search text and page index restored and the
			// grid built; postbacks rebuild it from the event handlers.
			if (!IsPostBack)
			{
				if (limitedLicense)
					btnDelete.Visible = btnAdd.Visible = false;

				txtSearchString.Text = SearchString;
				HyperPager1.CurrentPageIndex = SavedPageNum;
				GenerateGrid();
			}

			// When the posted event target equals that client id, the search is also run directly
			// from here.
			if (Request.Form["__EVENTTARGET"] == "ctl00_SPH_btnGo")
				btnGo_Click(null, null);
		}

		private void HyperGrid1_SortChanged(object sender, HyperGrid.SortChangedEventArgs args)
		{
			SortString = args.SortString;
			GenerateGrid();
		}

		private void HyperGrid1_RegenerateGrid(object sender, EventArgs args)
		{
			// Saves the pager's new page index so the same page is shown again on a later visit.
			SavedPageNum = HyperPager1.CurrentPageIndex;
			GenerateGrid();
		}

		private void btnGo_Click(object sender, EventArgs e)
		{
			// A new search resets the page to 0, both in session and on the pager, so a shorter
			// filtered list opens on its first page.
			SearchString = txtSearchString.Text.Trim();
			SavedPageNum = 0;
			HyperPager1.CurrentPageIndex = 0;
			GenerateGrid();
		}

		private void btnClear_Click(object sender, EventArgs e)
		{
			SearchString = string.Empty;
			SavedPageNum = 0;
			HyperPager1.CurrentPageIndex = 0;
			GenerateGrid();
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			// Checked row values come from the check box column bound to "id". Values that do not
			// parse as integers are skipped.
			foreach (string row in HyperGrid1.CheckedRows)
			{
				int serverId;
				if (!int.TryParse(row, out serverId))
					continue;

				try
				{
					ConfigServer.Delete(serverId);
				}
				catch (Exception ex)
				{
					// Messages containing these phrases are shown as they are; any other error
					// shows a localized generic message. Each failure overwrites ResultFailure, so
					// only the last one is displayed.
					if (ex.Message.IndexOf("Server cannot") > -1)
						ResultFailure = ex.Message;
					else if (ex.Message.IndexOf("currently sites assigned") > -1)
						ResultFailure = ex.Message;
					else
						ResultFailure = PageString("Error_DeleteServerFailed");
				}
			}
			// The grid is rebuilt after the loop, whether or not any delete failed.
			GenerateGrid();
		}

		private void GenerateGrid()
		{
			try
			{
				ConfigServer[] servers = ConfigServer.GetAll();
				ConfigSettings settings = AppConfigFile.Settings;
				// A RowsPerPage setting of 0 means 20 rows per page.
				int rowsPerPage = settings.RowsPerPage == 0 ? 20 : settings.RowsPerPage;

				servers = SearchFilter(servers);
				servers = GetServersSorted(servers);

				// The property names (name, id, ip, editURL) must match the column keys in
				// SetupHyperGrid. For example, ID 5 gives the editURL "frmServer.aspx?ServerId=5".
				var rows = servers.Select(s => new
				{
					name = s.Name,
					id = s.ID,
					ip = s.IP,
					editURL = string.Format("frmServer.aspx?ServerId={0}", s.ID)
				});

				SetupHyperGrid();
				HyperGridHelper.DataBindToLinq(HyperGrid1, HyperPager1, rowsPerPage, rows);
			}
			catch
			{
			}
		}

		private ConfigServer[] SearchFilter(ConfigServer[] servers)
		{
			// An empty or null search returns the array unchanged.
			if (string.IsNullOrEmpty(SearchString))
				return servers;

			// Matching is a case-insensitive substring test, done by upper-casing both sides; for
			// example, "web" matches "WEB01".
			return servers
				.Where(s => s.Name.ToUpperInvariant().IndexOf(SearchString.ToUpperInvariant(), StringComparison.InvariantCulture) != -1)
				.ToArray();
		}

		private ConfigServer[] GetServersSorted(ConfigServer[] servers)
		{
			// For "ip desc", field is "ip" and ascending is false. A plain "name" has a single
			// part, so it sorts ascending, as does any direction other than "desc".
			string[] parts = SortString.Trim().ToLowerInvariant().Split(' ');
			string field = parts[0];
			bool ascending = parts.Length != 2 || parts[1] != "desc";

			switch (field)
			{
				case "name":
					return ascending
						? servers.OrderBy(s => s.Name).ToArray()
						: servers.OrderByDescending(s => s.Name).ToArray();
				case "id":
					return ascending
						? servers.OrderBy(s => s.ID).ToArray()
						: servers.OrderByDescending(s => s.ID).ToArray();
				case "ip":
					return ascending
						? servers.OrderBy(s => s.IP).ToArray()
						: servers.OrderByDescending(s => s.IP).ToArray();
				// An unknown field falls back to sorting by name in ascending order.
				default:
					return servers.OrderBy(s => s.Name).ToArray();
			}
		}

		private void SetupHyperGrid()
		{
			HyperGrid1.SortDownImg = SkinImages + "Misc/down.gif";
			HyperGrid1.SortUpImg = SkinImages + "Misc/up.gif";
			HyperGrid1.SortString = SortString;
			// The columns are cleared because this runs on every regeneration; without it, each
			// rebuild would add a duplicate set.
			HyperGrid1.Columns.Clear();

			// This check box column is the source of HyperGrid1.CheckedRows, which btnDelete_Click
			// reads as server IDs.
			HyperGrid1.Columns.Add(new HGCheckBoxColumn("id"));

			HGDataColumn nameColumn = new HGDataColumn("name", GlobalString("@ServerName"));
			nameColumn.EnableSorting("name asc", "name desc");
			HyperGrid1.Columns.Add(nameColumn);

			HGNumberColumn idColumn = new HGNumberColumn("id", GlobalString("@ServerId"));
			idColumn.EnableSorting("id asc", "id desc", "id desc");
			idColumn.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			idColumn.CssClass = "FixedWidth";
			HyperGrid1.AddColumn(idColumn);

			HGNumberColumn ipColumn = new HGNumberColumn("ip", GlobalString("@ServerIP"));
			ipColumn.EnableSorting("ip asc", "ip desc", "ip desc");
			ipColumn.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			ipColumn.CssClass = "FixedWidth";
			HyperGrid1.AddColumn(ipColumn);

			HGUrlColumn urlColumn = new HGUrlColumn("editURL");
			HyperGrid1.Columns.Add(urlColumn);
			// Double-clicking a row opens that row's editURL.
			HyperGrid1.DoubleClickUrlColumn = urlColumn;

			// The Delete key triggers the delete button only when the functionality is Enterprise
			// and exactly one site license is held.
			if (Licensing.Functionality == FunctionalityKeyType.Enterprise && Licensing.ProductLicense.SiteLicenses == 1)
				HyperGrid1.DeleteKeyCallback = btnDelete.GetJavascriptCommand();
		}
	}
}
