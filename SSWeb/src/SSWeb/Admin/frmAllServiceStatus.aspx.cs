/*
 * This enterprise-only admin page lists every configured server with its status, memory figures,
 * top site and running query count. Page_Load rebuilds the grid columns and calls PopulateServers
 * on every request. PopulateServers gets a DataTable from GetStatus, sorts its default view by the
 * SortString held in view state, and binds it. GetStatus returns the application-wide cached table
 * when one exists. Otherwise it starts one background thread per server, each running a
 * StatusGetter that queries that server and fills a Hashtable. It then waits for and aborts
 * leftover threads, turns each result into one row, and caches the table for two minutes. The
 * refresh button removes that cache entry so the servers are queried again.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using EvbeDex;
using EvbeDex.Common;
using SmarterStats.Config;
using SmarterStats.Data;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using SSWeb.HelperClasses;

namespace SSWeb.Admin
{
	public class frmAllServiceStatus : CustomPage
	{
		protected EvbeDex.Web.Controls.ButtonBarIcon btnRefresh;
		protected EvbeDex.Web.Controls.HyperContextMenu HyperContextMenu1;
		protected System.Web.UI.UpdatePanel UpdatePanel1;
		protected EvbeDex.HyperControls.HyperGrid HyperGrid1;
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle2;

		public frmAllServiceStatus()
		{
			this.SkinPart = "SystemAdmin";
		}

		/// <summary>
		/// Lets the worker objects, which run on their own threads, look up this page's localized
		/// strings through the page instance.
		/// </summary>
		public delegate string PageStringDelegate(string id);

		/// <summary>
		/// Per-server worker: GetStatus fills the public fields, then runs DoWork on thd.
		/// GlobalString in DoWork is the one this class inherits from CustomPage, while
		/// page-specific strings go through the PageString delegate handed in by the constructor.
		/// </summary>
		private class StatusGetter : CustomPage
		{
			public Thread thd;
			public int serverID;
			public string serverIP;
			/// <summary>
			/// Stays null until DoWork reaches its last line. GetStatus treats null as a timed-out
			/// server.
			/// </summary>
			public Hashtable results;
			public CustomPage page;
			public string ServiceKey = "";
			private PageStringDelegate PageString;

			/// <summary>
			/// Status codes are strings. GetStatus compares the stored status to the literal "1" to
			/// decide whether memory figures are shown.
			/// </summary>
			public const string STATUS_RUNNING = "1";
			public const string STATUS_MRSNOTAUTHORIZED = "2";
			public const string STATUS_SERVERPAUSED = "3";
			public const string STATUS_NOTRUNNING = "4";
			public const string STATUS_NOTAVAILABLE = "5";

			public StatusGetter(PageStringDelegate PageStringFunction)
			{
				this.PageString = PageStringFunction;
			}

			/// <summary>
			/// Status starts as running and may be overwritten. ValidMRS false gives "2", and
			/// GatherPaused true then replaces it with "3" because it is checked later. Missing or
			/// unconvertible flag columns leave the status unchanged.
			/// </summary>
			public void DoWork()
			{
				Hashtable values = new Hashtable();
				string statusVal = STATUS_RUNNING;

				try
				{
					// The server's service key is placed inside the quoted argument of the
					// memory-usage query.
					String query = "select * from server_memory_usage('" + this.ServiceKey + "')";
					// The 60000 ms query timeout is shorter than the 65000 ms GetStatus waits on
					// each thread, so a slow query normally ends inside the wait.
					DataTable t = ServiceCommunication.ExecuteQuery(this.serverIP, query, new string[0],60000).TableData;
                    // These five reads go through the outer catch, so an empty result table or a
                    // missing column makes the whole server report as not running or not
                    // available.
                    values.Add("High", t.Rows[0]["High"]);
                    values.Add("Low", t.Rows[0]["Low"]);
                    values.Add("Current", t.Rows[0]["Current"]);
                    values.Add("HighSiteID", t.Rows[0]["HighSiteID"]);
                    values.Add("HighSiteName", t.Rows[0]["HighSiteName"]);
					// RunningQueries is read on its own, so a reply lacking it still counts as
					// running and shows "---" instead.
					try
					{
						values.Add("RunningQueries", t.Rows[0]["RunningQueries"]);
					}
					catch
					{
						values.Add("RunningQueries", "---");
					}
					try
					{
						if (!(bool)t.Rows[0]["ValidMRS"])
							statusVal = STATUS_MRSNOTAUTHORIZED;
					}
					catch { }
					try
					{
						if ((bool)t.Rows[0]["GatherPaused"])
							statusVal = STATUS_SERVERPAUSED;
					}
					catch { }
				}
				catch (Exception ex)
				{
					// The kind of failure is chosen from the exception text. Refused connections
					// or that timeout message mean not running. Anything else means not available,
					// with the exception message kept for display.
					if (ex.Message.ToLower().IndexOf("actively refused") > -1 || ex.Message.ToLower().IndexOf("did not properly respond after a period of time") > -1)
					{
						statusVal = STATUS_NOTRUNNING;
					}
					else
					{
						statusVal = STATUS_NOTAVAILABLE;
						values["StatusException"] = ex.ToString();
						values["StatusExceptionMessage"] = ex.Message;
					}
				}

				// Status is added to the same Hashtable that holds the query values, and
				// StatusString is then set from it for each of the five codes.
				values.Add("Status", statusVal);
				switch (statusVal)
				{
					case STATUS_RUNNING:
						values["StatusString"] = GlobalString("@Running");
						break;
					case STATUS_MRSNOTAUTHORIZED:
						values["StatusString"] = string.Format("<font class=\"tiptextcaution\">{0}</font>", PageString("MRSNotAuthorized"));
						break;
					case STATUS_SERVERPAUSED:
						values["StatusString"] = string.Format("<font class=\"tiptextcaution\">{0}</font>", PageString("ServerPaused"));
						break;
					case STATUS_NOTRUNNING:
						values["StatusString"] = PageString("NotRunning");
						break;
					case STATUS_NOTAVAILABLE:
						// The kept exception message is appended directly after the localized "not
						// available" text.
						values["StatusString"] = PageString("NotAvailable") + values["StatusExceptionMessage"].ToString();
						break;
				}

				// Results are published only at the very end, so a thread aborted before this
				// point leaves results null.
				this.results = values;
			}
		}
		/// <summary>
		/// The enterprise redirect and default sort run only on the first request. Afterwards the
		/// sort lives in view state, while the grid is rebuilt and rebound on every request.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!this.IsPostBack)
			{
				// ---- Enterprise only ---- //
				if (!this.IsEnterprise)
					Response.Redirect("~/admin/frmSites.aspx");

				// Sorting
				this.SortString = "Name asc";
			}

			// Create the grid and populate it
			this.CreateGrid();
			// Sort and refresh handlers call PopulateServers again later in the same postback, so
			// those requests bind twice. The second bind reads the cached table unless refresh has
			// removed it.
			this.PopulateServers();
		}
		#region Web Form Designer generated code
		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.HyperGrid1.SortChanged += new EvbeDex.HyperControls.HyperGrid.SortChangedEventHandler(this.HyperGrid1_SortChanged);
			this.btnRefresh.Click += new System.EventHandler(this.Refresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Function to handle sorting changes on the DataGrid
		/// </summary>
		private void HyperGrid1_SortChanged(object sender, EvbeDex.HyperControls.HyperGrid.SortChangedEventArgs args)
		{
			// Change the sort string
			this.SortString = args.SortString;

			// Now repopulate
			this.PopulateServers();
		}

		/// <summary>
		/// Function to create the columns on the server grid
		/// </summary>
		private void CreateGrid()
		{
			this.HyperGrid1.SortDownImg = this.SkinImages + "Misc/down.gif";
			this.HyperGrid1.SortUpImg = this.SkinImages + "Misc/up.gif";
			this.HyperGrid1.SortString = this.SortString;
			// Columns are cleared first because CreateGrid runs on every request and would
			// otherwise stack duplicate columns.
			this.HyperGrid1.Columns.Clear();

			// Name
			EvbeDex.HyperControls.HGDataColumn col = new EvbeDex.HyperControls.HGDataColumn("Name", GlobalString("@ServerName"));
			// Sort expressions name DataTable columns, so they must match the names created in
			// GetStatus for DataView.Sort to accept them.
			col.EnableSorting("Name asc", "Name desc");
            col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
			this.HyperGrid1.AddColumn(col);

			// Status
			col = new EvbeDex.HyperControls.HGDataColumn("Status", GlobalString("@Status"));
			col.EnableSorting("Status asc", "Status desc");
            col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			this.HyperGrid1.AddColumn(col);

			// High/Low/Current
			col = new EvbeDex.HyperControls.HGDataColumn("HighLowCurrent", GlobalString("@HighCurrentLow"));
			col.EnableSorting("HighLowCurrent asc", "HighLowCurrent desc");
            col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			this.HyperGrid1.AddColumn(col);

			// High Site Name
			col = new EvbeDex.HyperControls.HGDataColumn("HighSiteName", GlobalString("@HighSiteName"));
			col.EnableSorting("HighSiteName asc", "HighSiteName desc");
            col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Left;
			this.HyperGrid1.AddColumn(col);

			// High Site ID
			col = new EvbeDex.HyperControls.HGDataColumn("HighSiteID", GlobalString("@HighSiteID"));
			col.EnableSorting("HighSiteID asc", "HighSiteID desc");
            col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
			this.HyperGrid1.AddColumn(col);

            // Running Queries
            col = new EvbeDex.HyperControls.HGDataColumn("RunningQueries", GlobalString("@Queries"));
            col.EnableSorting("RunningQueries asc", "RunningQueries desc");
            col.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
            this.HyperGrid1.AddColumn(col);
		}


		/// <summary>
		/// Function to populate servers in the grid
		/// </summary>
		private void PopulateServers()
		{

			// Load servers
			ConfigServer[] arr = ConfigServer.GetAll();

			DataTable serverStatus = GetStatus(arr);

			// Get the data view and sort it
			DataView dv = serverStatus.DefaultView;
			// SortString is set on the first load before any call here, e.g. "Name asc". All table
			// columns are untyped strings, so sorting compares text.
			dv.Sort = this.SortString;

			// Bind it
			this.HyperGrid1.DataSource = dv;
			this.HyperGrid1.DataBind();

		}


		/// <summary>
		/// Toggles the sort order and repopulates the grid
		/// </summary>
		private void dgResults_SortCommand(object source, DataGridSortCommandEventArgs e)
		{
			// Change the sort
			if (this.SortString == e.SortExpression)
				this.SortString = e.SortExpression + " desc";
			else
				this.SortString = e.SortExpression;

			//Repopulate
			this.PopulateServers();
		}


		/// <summary>
		/// Holds the current sort string
		/// </summary>
		private string SortString
		{
			// Null until Page_Load sets the default on the first request.
			get { return (string)ViewState["___SortString"]; }
			set { ViewState["___SortString"] = value; }
		}




		/// <summary>
		/// Gets the status of each server, cached for two minutes
		/// </summary>
		public DataTable GetStatus(ConfigServer[] arr)
		{
			DataRow r;

			DataTable t = new DataTable("data");
			ArrayList threads = new ArrayList();

			// This key refers to the shared application cache, so all users of the page share one
			// result. Refresh_Click removes the same literal key.
			string serverStatusFileName = "frmAllServiceStatus.aspx_ServerStatusList";

			// ------ is there a cached version ------ //
			if (HttpContext.Current.Cache[serverStatusFileName] != null)
				return (DataTable)HttpContext.Current.Cache[serverStatusFileName];

			// ------ create table ------ //
			t.Columns.Add("Name");
			t.Columns.Add("ID");
			t.Columns.Add("IDSort");
			t.Columns.Add("IP");
			t.Columns.Add("Status");
			t.Columns.Add("HighLowCurrent");
			t.Columns.Add("HighSort");
			t.Columns.Add("HighSiteID");
			t.Columns.Add("HighSiteIDSort");
			t.Columns.Add("HighSiteName");
			t.Columns.Add("RunningQueries");

			StatusGetter sg;
			foreach (ConfigServer server in arr)
			{
				sg = new StatusGetter(this.PageString);
				sg.ServiceKey = server.ServiceKey;
				sg.serverID = server.ID;
				sg.serverIP = server.IP;
				sg.page = this;
				// All threads are started before any join, so the servers are queried in parallel.
				sg.thd = new Thread(new ThreadStart(sg.DoWork));
				// Background threads do not keep the process alive if the request or application
				// ends.
				sg.thd.IsBackground = true;
				sg.thd.Name = "AllServerDetail_" + server.ID.ToString();
				sg.thd.Start();
				threads.Add(sg);
			}

			// Each join waits up to 65 seconds from the moment that join begins; threads that
			// already finished return at once.
			foreach (StatusGetter getter in threads)
				getter.thd.Join(65000);

			// Any worker still running after its wait is aborted, and its results stay null.
			foreach (StatusGetter getter in threads)
				if (getter.thd.IsAlive) getter.thd.Abort();


			Hashtable status = new Hashtable();
			// Keyed by server ID. Null marks a server whose worker produced nothing, and later
			// becomes a timed-out row.
			foreach (StatusGetter getter in threads)
				if (getter.results != null)
					status[getter.serverID] = getter.results;
				else
					status[getter.serverID] = null;

			threads.Clear();

			foreach (ConfigServer server in arr)
			{
				r = t.NewRow();

				r["Name"] = server.Name;
				r["ID"] = server.ID;
				// IDs are padded to ten digits so that text order matches numeric order, e.g. 42
				// becomes "0000000042".
				r["IDSort"] = server.ID.ToString("0000000000");
				r["IP"] = server.IP;

				// A timed-out server still gets a row, with question marks and N/A placeholders in
				// every figure.
				if (status[server.ID] == null)
				{
					r["Status"] = "<font color=red>" + this.GlobalString("@TimedOut") + "</font>";
					r["HighLowCurrent"] = "? / ? / ?";
					r["HighSort"] = "0";
					r["HighSiteID"] = this.GlobalString("@NA");
					r["HighSiteIDSort"] = "0";
					r["HighSiteName"] = this.GlobalString("@NA");
					r["RunningQueries"] = this.GlobalString("@NA");
					t.Rows.Add(r);
					continue;
				}

				Hashtable h = (Hashtable)status[server.ID];

				// Only status "1" shows figures. Every other code shows its StatusString with
				// placeholders.
				if (h["Status"].ToString() == "1")
				{
					r["Status"] = h["StatusString"];
					double high = Convert.ToDouble(h["High"]);
					double low = Convert.ToDouble(h["Low"]);
					double current = Convert.ToDouble(h["Current"]);
					// Byte counts are divided by 1024 twice to give whole megabytes in the order
					// high, current, low. For example, a high of 2147483648 becomes "2,048" under
					// a comma-grouping culture.
					r["HighLowCurrent"] = String.Format("{0:N0} / {1:N0} / {2:N0}", high / 1024 / 1024, current / 1024 / 1024, low / 1024 / 1024);
					// Padded to fifteen digits so text order follows the numeric high value.
					r["HighSort"] = Convert.ToInt64(high).ToString("000000000000000");
					r["HighSiteID"] = h["HighSiteID"];
					r["HighSiteIDSort"] = Convert.ToInt32(h["HighSiteID"]).ToString("0000000000");
					r["HighSiteName"] = h["HighSiteName"];
					try
					{
						r["RunningQueries"] = h["RunningQueries"];
					}
					catch
					{
						r["RunningQueries"] = h["---"];
					}
				}
				else
				{
					r["Status"] = h["StatusString"];
					r["HighLowCurrent"] = "? / ? / ?";
					r["HighSort"] = "0";
					r["HighSiteID"] = this.GlobalString("@NA");
					r["HighSiteIDSort"] = "0";
					r["HighSiteName"] = this.GlobalString("@NA");
					r["RunningQueries"] = this.GlobalString("@NA");
				}

				t.Rows.Add(r);
			}

			// Just in case there are no rows
			if (t.Rows.Count == 0)
				t.Rows.Add(t.NewRow());

			// The entry expires two minutes from now with no sliding expiration. When there are no
			// servers, one blank row is added first so the table is never empty.
			HttpContext.Current.Cache.Insert(serverStatusFileName, t, null, DateTime.Now.AddMinutes(2), TimeSpan.Zero);

			return t;
		}


		/// <summary>
		/// Page_Load has already populated from the cache earlier in this request; removing the key
		/// here makes this second population query every server again.
		/// </summary>
		private void Refresh_Click(object sender, System.EventArgs e)
		{
			this.Cache.Remove("frmAllServiceStatus.aspx_ServerStatusList");
			PopulateServers();
		}
	}
}
