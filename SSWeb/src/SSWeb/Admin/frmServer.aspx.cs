/*
 * Add-or-edit page for one configured stats server, with tabs for general, importing and
 * processing settings. The ServerId query value selects the mode: a positive id edits that server,
 * while a missing or non-numeric value gives 0 and add mode. First load sets up the tabs and the
 * importing control, then shows the id controls, applies license limits, loads values from
 * defaults or from the existing server, and builds the processing row. Save validates all tabs,
 * then adds or updates the server, pushes processing and importing settings to the server's
 * service, and returns to the server list unless those pushes report an error.
 */
using System;
using System.Data;
using SmarterStats.Config;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;
using SSWeb.UserControls;
using EvbeDex.Common;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using Telerik.WebControls;

namespace SSWeb.Admin
{
	public partial class frmServer : CustomPage
	{
		protected ButtonBarIcon btnSave;
		protected ButtonBarIcon btnCancel;
		private ConfigServer _editServer;
		private int _editServerId = -1;
		/// <summary>
		/// Set when a remote settings save returns an error text.
		/// </summary>
		private bool _settingsRejected;
		protected RadTabStrip TabStrip;
		protected Tab Tab1;
    protected Tab Tab2;
    protected Tab Tab3;
		protected System.Web.UI.UpdatePanel UpdatePanel1;
		protected RadMultiPage MP1;
		protected PageView pvOptions;
		protected System.Web.UI.HtmlControls.HtmlTable tblContent;
    protected EvbeDex.Web.Controls.GlobalizedLabel GlobalizedLabel2;
    protected System.Web.UI.WebControls.Label lblServerId;
    protected System.Web.UI.WebControls.TextBox txtServerId;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblServerIP;
    protected System.Web.UI.WebControls.TextBox txtServerIp;
    protected EvbeDex.Web.Controls.GlobalizedLabel lblServer;
    protected System.Web.UI.WebControls.TextBox txtServerName;
		protected PageView pvImporting;
		protected ImportingServerFields ImportingServerFields1;
		protected PageView pvProcessing;
		protected ProcServerFields ProcServerFields1;
		public DataTable data;


		private bool IsAddMode
		{
			get
			{
				return (EditServerId == 0);
			}
		}

		private bool IsEditMode
		{
			get
			{
				return (EditServerId > 0);
			}
		}

		private ConfigServer EditServer
		{
			get
			{
				if (_editServer == null)
				{
					_editServer = ConfigServer.GetOne(EditServerId);
				}

				return _editServer;
			}
		}

		/// <summary>
		/// Parses ServerId once per request and caches it. Blank or non-numeric text becomes 0,
		/// which means add mode.
		/// </summary>
		private int EditServerId
		{
			get
			{
				if (_editServerId == -1)
				{
					string strServerId = Request.QueryString["ServerId"];
					int serverId;

					if (!string.IsNullOrEmpty(strServerId) && Int32.TryParse(strServerId, out serverId))
					{
						_editServerId = serverId;
					}
					else
					{
						_editServerId = 0;
					}
				}

				return _editServerId;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			this.btnSave.Click += new EventHandler(btnSave_Click);
			this.Load += new EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				RadHelper.Setup(TabStrip, MP1, Page);
        ImportingServerFields1.Setup(this);
        InitializeControls();
			}
		}

		private void InitializeControls()
		{
			SetVisibility();
			FillLists();
			SetFields();
      fillProcess();
		}

		private void SetVisibility()
		{
			if (IsAddMode)
			{
        lblServerId.Visible = false;
        txtServerId.Visible = true;
			}
			else
			{
        lblServerId.Visible = true;
        txtServerId.Visible = false;
			}
		}

		private void FillLists()
		{
			// Without an activated license, or with Professional functionality, the name and IP
			// cannot be edited. SetServerSettings then leaves those server properties unchanged.
			if (!Licensing.IsLicenseActivated || Licensing.Functionality == FunctionalityKeyType.Professional)
			{
				txtServerName.Enabled = txtServerIp.Enabled = false;
			}
		}

		private void SetFields()
		{
			if (IsAddMode)
			{
        // Suggests the next free id. ValidateInput still rejects it if another server has taken
        // that id by save time.
        txtServerId.Text = ConfigServer.GetFreeServerID().ToString();
        ImportingServerFields1.LoadDefaults();
        ProcServerFields1.LoadFromDefaults();
			}
			else
			{
        lblServerId.Text = EditServer.ID.ToString();
        txtServerId.Text = EditServer.ID.ToString();
				txtServerIp.Text = EditServer.IP;
				txtServerName.Text = EditServer.Name;
				
				ImportingServerFields1.LoadServer(IsAddMode, EditServer.IP);
			}
		}

    /// <summary>
    /// Builds data as one row: ServerID and ServerName come from the page, Priority is copied from
    /// the first row of the remote config_server table, and status is left empty. Any failure, such
    /// as a label without a number or an unreachable service, is swallowed, and the finally block
    /// still adds the row with whatever was filled.
    /// </summary>
    private void fillProcess()
    {
      // Create an empty DataTable.
      data = new DataTable("data");

      // Create new DataColumns, set the properties and add to DataTable.
      data.Columns.Add("ServerID");
      data.Columns.Add("ServerName");
      data.Columns.Add("status");
      data.Columns.Add("Priority");

      DataRow dRow = data.NewRow();

      try
      {
        dRow["ServerID"] = Convert.ToInt32(lblServerId.Text);
        dRow["ServerName"] = txtServerName.Text;
        ConfigServer server = ConfigServer.GetOne(Convert.ToInt32(lblServerId.Text));
        DataTable config = ServiceCommunication.ExecuteQuery(server.IP, "select * from config_server", new string[0], XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
        
        foreach (DataColumn dc in data.Columns)
        {
          // Only columns other than these three are copied, which, given the columns added above,
          // means Priority.
          if (dc.ColumnName.ToLower() != "serverid" && dc.ColumnName.ToLower() != "servername" && dc.ColumnName.ToLower() != "status")
            dRow[dc.ColumnName] = config.Rows[0][dc.ColumnName];
        }
      }
      catch
      {
        
      }
      finally
      {
        lock (data.Rows.SyncRoot) { data.Rows.Add(dRow); }
      }

      if(!IsAddMode)
        ProcServerFields1.LoadFromServer(lblServerId.Text);

    }
    

  
		#region Save

		private void btnSave_Click(object sender, EventArgs e)
		{
			// ValidateInput can fail with an empty errorText. In that case no message is set and
			// nothing is saved.
			string errorText = string.Empty;
			bool success = true;
			
			if (!ValidateInput(out errorText))
			{
				success = false;
				if (errorText != "")
				{
					ResultFailure = errorText;
				}
			}

			if (success)
			{
				if (IsAddMode)
				{

					Add();
				}
				else
				{
					Save();
				}

				// The redirect is skipped if SetServerSettings recorded a processing or importing error, so that
				// message is seen on this page.
				if (!_settingsRejected)
				{
					Response.Redirect("frmServers.aspx");
				}
			}
		}

		private void Add()
		{
      ConfigServer server = new ConfigServer();
      // ValidateInput has already confirmed that the id is numeric and unused, so TryParse fills
      // ID here.
      Int32.TryParse(txtServerId.Text.Trim(), out server.ID);
      server.ServiceKey = ConfigServer.CreateKey();
      // Remote settings are pushed before server.Save, and the save still runs when they were
      // rejected. Only the redirect is skipped.
      SetServerSettings(server);
      server.Save();
		}

		private void Save()
		{
			SetServerSettings(EditServer);
			EditServer.Save();
		}

		private void SetServerSettings(ConfigServer server)
		{
			if (txtServerName.Enabled)
			{
				server.Name = txtServerName.Text.Trim();
			}

			if (txtServerIp.Enabled)
			{
				server.IP = txtServerIp.Text.Trim();
			}

      string errorReturn = "";

      // Remote saves happen only when the importing control's idle-time box is enabled. They go to
      // server.IP, which already holds the new IP if it was edited.
      if (ImportingServerFields1.TxtIdleTimeBetweenLoops.Enabled)
      {
        // First save the processing server fields
        errorReturn = ProcServerFields1.SaveToServer(server.IP);
        if (errorReturn == "")
        {
          // Save the importing server fields
          errorReturn = ImportingServerFields1.SaveServer(server.IP);
        }
        // A processing error stops the importing save. Either error is shown and flags the page so
        // it does not redirect.
        if (errorReturn != "")
        {
          ResultFailure = errorReturn;
          _settingsRejected = true;
        }
      }
			
		}

		/// <summary>
		/// Returns at the first failed check, in this order: importing fields, then the add-mode id
		/// (blank, non-integer, already used), then the IP (blank, bad format, already used when
		/// adding), then the name (blank, or containing a space as in "web 1"), then processing
		/// fields. errorText carries the page string for the check that failed.
		/// </summary>
		private bool ValidateInput(out string errorText)
		{
			errorText = "";

      // validate the import server fields
      if (ImportingServerFields1.TxtIdleTimeBetweenLoops.Enabled && !ImportingServerFields1.Validation(out errorText))
      {
        return false;
      }
      
      if (IsAddMode)
			{
				string strServerId = txtServerId.Text.Trim();
				int serverId = 0;

				if (strServerId.Length == 0)
				{
					errorText = PageString("Error_BlankServerID");
					return false;
				}

				if (!Int32.TryParse(strServerId, out serverId))
				{
					errorText = PageString("Error_ServerIDNonInt");
					return false;
				}

				if (ConfigServer.ServerIDExists(serverId))
				{
					errorText = PageString("Error_ServerIDAlreadyAssigned");
					return false;
				}
			}

			string ip = txtServerIp.Text.Trim();
			if (ip.Length == 0)
			{
				errorText = PageString("Error_BlankServerIP");
				return false;
			}

			if (!Parser.VerifyIP(ip))
			{
				errorText = string.Format(PageString("Error_InvalidIP"), ip);
				return false;
			}

			if (IsAddMode && ConfigServer.ServerIPExists(ip))
			{
				errorText = PageString("Error_ServerIPAlreadyAssigned");
				return false;
			}

			string serverName = txtServerName.Text.Trim();
			if (serverName.Length == 0)
			{
				errorText = PageString("Error_BlankServerName");
				return false;
			}

			if (serverName.IndexOf(" ") > -1)
			{
				errorText = PageString("Error_ServerNameContainsSpace");
				return false;
			}

			if (ImportingServerFields1.TxtIdleTimeBetweenLoops.Enabled && !ProcServerFields1.Validation(out errorText))
			{
				return false;
			}

			return true;
		}

	#endregion
	}
}
