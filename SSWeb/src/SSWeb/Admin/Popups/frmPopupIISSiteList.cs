/*
 * Popup that asks a stats server's service for the IIS sites it hosts and lets the user pick one.
 * The server comes from the serverId query value, which is parsed once and cached along with the
 * loaded ConfigServer. The list box, sorted by site name, is filled only on the first request. On
 * OK, a client startup script is registered that passes the chosen item's packed value to the
 * page, or a cancel script when nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using SmarterStats.Config;
using EvbeDex.Common;
using EvbeDex.Web.Controls;
using SSWeb.HelperClasses;

namespace SSWeb.Admin.Popups
{
	public class frmPopupIISSiteList : CustomPage
	{
		protected UpdatePanel UpdatePanel1;
		protected ButtonBarIcon btnCancel;
		protected ButtonBarIcon btnOK;

		protected ListBox lstSites;
		private int _serverId = -1;
		private ConfigServer _server;

		/// <summary>
		/// Parses serverId once per request. A missing or non-numeric value leaves 0 from TryParse,
		/// and because 0 is not the -1 sentinel, parsing is not repeated.
		/// </summary>
		private int ServerId
		{
			get
			{
				if (_serverId == -1)
				{
					int.TryParse((Request.QueryString["serverId"] ?? ""), out _serverId);
				}

				return _serverId;
			}
		}

		private ConfigServer Server
		{
			get
			{
				if (_server == null)
				{
					_server = ConfigServer.GetOne(ServerId);
				}

				return _server;
			}
		}

		public class arrobj : IComparable
		{
			public string name = "";
			public string val = "";

			public int CompareTo(object obj)
			{
				arrobj me = this;
				arrobj other = obj as arrobj;

				if (me == null || other == null)
				{
					return 0;
				}

				return (me.name).CompareTo(other.name);
			}
		}

		protected override void OnInit(EventArgs e)
		{
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				FillSiteList();
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			string script = "frmPopupIISSiteList_Cancel();";
			// SelectedIndex is -1 when no row is selected, so the cancel script stays in place.
			if (lstSites.SelectedIndex != -1)
			{
				string altID = lstSites.SelectedItem.Value;
				// The packed value is escaped before it is placed inside single quotes in the
				// script text.
				script = string.Format("frmPopupIISSIteList_OK('{0}');", TextHelper.EscapeString(altID));
			}

			ScriptManager.RegisterStartupScript(this, this.GetType(), "OK", script, true);
		}

		private void FillSiteList()
		{
			try
			{
				lstSites.Items.Clear();

				string query = String.Format("select * from get_iis_site_info('{0}')", Server.ServiceKey);
				DataTable dsSites = ServiceCommunication.ExecuteQuery(Server.IP, query, 300000).TableData;

				List<ListItem> itemList = new List<ListItem>();
				foreach (DataRow drSite in dsSites.Rows)
				{
					ListItem li = new ListItem();
					li.Text = drSite["SiteName"].ToString();
					// Each item's value packs five site fields as space-separated key=value pairs
					// (siteID, siteName, defaultDocs, logPath, hostHeaders), and the OK script
					// hands this string on whole.
					li.Value = String.Format("siteID={0} siteName={1} defaultDocs={2} logPath={3} hostHeaders={4}", drSite["SiteID"], drSite["SiteName"], drSite["DefaultDocs"], drSite["LogPath"], drSite["HostHeaders"]);
					itemList.Add(li);
				}

				// Items are sorted by their display text with string.CompareTo, which is
				// culture-sensitive, before they are added to the list.
				itemList.Sort(SortListItems);

				foreach (ListItem li in itemList)
				{
					lstSites.Items.Add(li);
				}
			}
			catch (Exception ex)
			{
				// These three known failures produce a page message; any other exception shows
				// its own message.
				if (ex.Message.Contains("Access is denied"))
				{
					ResultFailure = PageString("AccessDenied");
				}
				else if (ex.Message.Contains("NotIIS6Compatible"))
				{
					ResultFailure = PageString("NotIIS6Compatible");
				}
				else if (ex.Message.Contains("UnableToConnectRemoteServer"))
				{
					ResultFailure = PageString("UnableToConnectRemoteServer");
				}
				else
				{
					ResultFailure = ex.Message;
				}
			}
		}

		private int SortListItems(ListItem li1, ListItem li2)
		{
			return li1.Text.CompareTo(li2.Text);
		}
	}
}
