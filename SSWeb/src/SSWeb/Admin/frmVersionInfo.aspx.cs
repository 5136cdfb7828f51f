/*
 * Shows an enterprise-only grid listing each configured server with its ID, version and build
 * date. Server status comes from ThreadOps.GetStatus and is kept in the application cache with a
 * five-minute sliding expiration, so refreshes and sort changes within that window reuse the same
 * table. If no row has ServerID 0, a row for the running web application is added at the top,
 * built from the executing assembly's version and file write time. The sort order is kept in
 * session state and applied to the table's default view before binding.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SSWeb.HelperClasses;
using EvbeDex.HyperControls;
using SmarterStats.Data;
using System.Reflection;
using System.IO;
using SmarterStats.Config;
using System.Data.SqlClient;

namespace SSWeb.Admin
{
	public partial class frmVersionInfo : SSWeb.HelperClasses.CustomPage
	{
		 private string SearchString
		{
			get
			{
				if(Session["LastServiceVersionSearchString"]!=null)
					return (string) Session["LastServiceVersionSearchString"];
				else
					return String.Empty;
			}
			set
			{
				Session["LastServiceVersionSearchString"]=value;
			}
		}

		private int SavedPageNum
		{
			get
			{
				if(Session["LastServiceVersionSavedPageNum"] != null)
					return (int) Session["LastServiceVersionSavedPageNum"];
				else
					return 0;
			}
			set
			{
				Session["LastServiceVersionSavedPageNum"] = value;
			}
		}

		/// <summary>
		/// On a cache miss the table is rebuilt through UpdateFullTable, which also caches it. The
		/// setter re-inserts the table under the same key with the same five-minute sliding
		/// expiration.
		/// </summary>
		private System.Data.DataTable FullTable
		{
			get
			{
				object o = Cache["VersionInfo-FullTable"];
				if (o == null)
				{
					return UpdateFullTable();
				}
				return (System.Data.DataTable)o;
			}
			set
			{
				Cache.Insert("VersionInfo-FullTable", value, null, DateTime.MaxValue, new TimeSpan(0, 5, 0), System.Web.Caching.CacheItemPriority.High, null);
			}
		}

		/// <summary>
		/// Sorts by server name ascending when the session holds no sort string.
		/// </summary>
		public string SortString
		{
			get
			{
				return Session["ServiceVersionSortString"] as string ?? "ServerName asc";
			}
			set
			{
				Session["ServiceVersionSortString"] = value;
			}
		}

		private int CurrentPage
		{
			get
			{
				return (int)this.ViewState["___PageNum"];
			}
			set
			{
				this.ViewState["___PageNum"] = value;
			}
		}

		override protected void OnInit(EventArgs e)
		{
			btnRefresh.Click += new System.EventHandler(btnRefresh_Click);
			HyperGrid1.SortChanged += new EvbeDex.HyperControls.HyperGrid.SortChangedEventHandler(HyperGrid1_SortChanged);

			Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		void HyperGrid1_SortChanged(object sender, EvbeDex.HyperControls.HyperGrid.SortChangedEventArgs args)
		{
			// Stores the new sort in session first, because GenerateGrid reads SortString both for
			// the grid and for the view's sort.
			SortString = args.SortString;
			GenerateGrid();
		}

		void btnRefresh_Click(object sender, EventArgs e)
		{
			GenerateGrid();
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			ShowGridFooter = true;
			if (!IsPostBack)
			{
				// Non-enterprise installs are sent to the site list. The second argument ends the
				// response, so the grid is not built.
				if (!IsEnterprise)
				{
					Response.Redirect("~/admin/frmSites.aspx", true);
					return;
				}
				GenerateGrid();
			}
		}

		private void GenerateGrid()
		{
			try
			{
				SetupHyperGrid();

				bool hasLocalServer = false;
				// Looks for a row whose ServerID reads as '0', the ID this page gives to its own
				// row for the running application.
				foreach (DataRow dr in FullTable.Rows)
				{
					if (dr["ServerID"].ToString() == "0")
					{
						hasLocalServer = true;
					}
				}

				if (!hasLocalServer)
				{
					// The row is inserted at position 0 before its fields are set; it is already
					// part of the table, so the assignments below land in the table.
					DataRow dr = FullTable.NewRow();
					FullTable.Rows.InsertAt(dr, 0);
					dr["ServerID"] = 0;
					dr["ServerName"] = PageString("MRS");
					dr["Version"] = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(3);
					try
					{
						FileInfo fi = new FileInfo(Assembly.GetExecutingAssembly().Location);
						DateTime dt = fi.LastWriteTime;
						// BuildDate holds the write time as a file-time number, and
						// BuildDateString holds the short-date text shown in the grid. If reading
						// the file fails, these fields and Status stay empty, but the row is still
						// kept.
						dr["BuildDate"] = dt.ToFileTimeUtc();
						dr["BuildDateString"] = dt.ToString("d");
						dr["Status"] = GlobalString("@Running");
					}
					catch (Exception) { }

					// Re-inserting the same table into the cache restarts its five-minute sliding
					// expiration.
					FullTable = FullTable;
				}

				int count = FullTable.Rows.Count;
				// The sort is set on every call, because the cached table may be reused under a
				// different SortString.
				FullTable.DefaultView.Sort = SortString;

				HyperGrid1.DataSource = FullTable;
				HyperGrid1.DataBind();
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Rebuilds the four columns on every call. Each column offers asc and desc sort strings in
		/// the same 'Column direction' form as the default sort.
		/// </summary>
		private void SetupHyperGrid()
		{
			HyperGrid1.SortDownImg = SkinImages + "Misc/down.gif";
			HyperGrid1.SortUpImg = SkinImages + "Misc/up.gif";
			HyperGrid1.SortString = SortString;

			HyperGrid1.Columns.Clear();

			HGDataColumn col = new HGDataColumn("ServerName", GlobalString("@ServerName"));
			col.EnableSorting("ServerName asc", "ServerName desc");
			col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
			HyperGrid1.AddColumn(col);

			col = new HGDataColumn("ServerID", GlobalString("@ServerID"));
			col.EnableSorting("ServerID asc", "ServerID desc");
			col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			HyperGrid1.AddColumn(col);

			col = new HGDataColumn("Version", GlobalString("@Version"));
			col.EnableSorting("Version asc", "Version desc");
			col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			HyperGrid1.AddColumn(col);

			col = new HGDataColumn("BuildDateString", PageString("BuildDate"));
			col.EnableSorting("BuildDateString asc", "BuildDateString desc");
			col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			HyperGrid1.AddColumn(col);
		}

		/// <summary>
		/// Removes any old entry, fetches fresh status for all configured servers, and caches the
		/// result with the same expiration the FullTable setter uses.
		/// </summary>
		private System.Data.DataTable UpdateFullTable()
		{
			Cache.Remove("VersionInfo-FullTable");

			ConfigServer[] servers = ConfigServer.GetAll();
			System.Data.DataTable dtc = ThreadOps.GetStatus(servers);

			Cache.Insert("VersionInfo-FullTable", dtc, null, DateTime.MaxValue, new TimeSpan(0, 5, 0), System.Web.Caching.CacheItemPriority.High, null);

			dtc.DefaultView.Sort = SortString;

			return dtc;
		}
	}
}
