/*
 * Shows an FTP server's folders and files in a Telerik tree inside an admin popup. Connection
 * settings are read lazily from the query string, except the password, which comes from the posted
 * form or the view state. On the first request the page probes the server root: on success it adds
 * one expandable root node, otherwise it hides the OK button and shows an error. Each node
 * expansion then lists that folder on the server, adding folder nodes before file nodes under the
 * clicked node.
 */
namespace SSWeb.Admin.Popups
{
	using System;
	using System.Linq;
	using System.Web;
	using EvbeDex.HyperControls;
	using EvbeDex.Web.Controls;
	using SSWeb.HelperClasses;
	using Telerik.WebControls;

	public partial class frmFtpFileBrowser : CustomPage
	{
		/// <summary>
		/// Icon used for the root node and for every folder node.
		/// </summary>
		private string folderImageUrl = "folder.gif";
		/// <summary>
		/// Null, and -1 for the port, mean the value has not been read from the request yet.
		/// </summary>
		private string _serverAddress = null;
		private int _port = -1;
		private string _userName = null;
		private string _password = null;
		private string _wildCard = null;

		/// <summary>
		/// Gets the FTP server address.
		/// </summary>
		private string ServerAddress
		{
			get
			{
				if (_serverAddress == null)
				{
					_serverAddress = Request.QueryString["server"] ?? "";
				}

				return _serverAddress;
			}
		}

		/// <summary>
		/// Gets the FTP server port.
		/// </summary>
		private int Port
		{
			get
			{
				if (_port == -1)
				{
					string tmpPort = Request.QueryString["port"] ?? "";
					// TryParse leaves 0 on failure, and a parsed -1 is also changed to 0 so the
					// sentinel is not kept. For example, "abc" gives 0, "21" gives 21 and "-1"
					// gives 0.
					if (!int.TryParse(tmpPort, out _port) || _port == -1)
					{
						_port = 0;
					}
				}
				return _port;
			}
		}

		/// <summary>
		/// Gets the FTP login UserName.
		/// </summary>
		private string UserName
		{
			get
			{
				if (_userName == null)
				{
					_userName = Request.QueryString["username"] ?? "";
				}

				return _userName;
			}
		}

		/// <summary>
		/// Gets the FTP login Password. frmSite posts it, so that it is not in the URL; the view
		/// state keeps it for the tree's postbacks.
		/// </summary>
		private string Password
		{
			get
			{
				if (_password == null)
				{
					// The form value wins, then the view state, then an empty string. Caching the
					// empty string stops the request from being searched again.
					_password = Request.Form["Password"] ?? ViewState["Password"] as string ?? "";
					ViewState["Password"] = _password;
				}

				return _password;
			}
		}

		private string WildCard
		{
			get
			{
				if (_wildCard == null)
				{
					_wildCard = Request.QueryString["WildCard"] ?? "";
				}

				return _wildCard;
			}
		}

		/* ****************************************************************************************
		 * PAGE OPERATION METHODS
		 * ****************************************************************************************/
		#region Page_OperationMethods

		protected override void OnInit(EventArgs e)
		{
			// The handlers are attached before base.OnInit, so they are in place for the rest of
			// the page cycle.
			tvFtpFileBrowser.NodeExpand += tvFtpFileBrowser_NodeExpand;
			Load += Page_Load;
			base.OnInit(e);
		}

		//***********************************************************************************************
		//*  Event:  Page_Load()
		//***********************************************************************************************
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The tree is built only on the first request. Later expansions arrive as callbacks
			// that are handled by tvFtpFileBrowser_NodeExpand.
			if (!IsPostBack)
			{
				EvbeDex.Web.RadHelper.Setup(tvFtpFileBrowser, Page);
				SetupFtpFileBrowserTree();
			}
		}

		/***********************************************************************************************
		 *  Function:  SetupFtpFileBrowserTree()
		 *  
		 *  Description: Setup the FTP file browser tree.
		 ***********************************************************************************************/
		private void SetupFtpFileBrowserTree()
		{
			bool success = false;
			try
			{
				// An empty path lists the server root. Only the success flag is used here, and the
				// listed entries are dropped.
				var ftp = new FtpResourceRetriever(ServerAddress, Port, UserName, Password, "");
				ftp.GetDirectoryElements();
				success = ftp.success;
			}
			catch
			{
			}

			// An exception thrown by the retriever leaves success false and is handled like a
			// failed connection.
			if (success)
			{
				RadTreeNode rootNode = new RadTreeNode();
				// The localized "root" text is formatted with the server address.
				rootNode.Text = string.Format(PageString("root"), ServerAddress);
				rootNode.ImageUrl = folderImageUrl;
				rootNode.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
				// The expand handler HtmlDecodes node values, and "/" passes through unchanged.
				rootNode.Value = "/";

				tvFtpFileBrowser.Nodes.Add(rootNode);
			}
			else
			{
				// Hiding OK means nothing can be chosen when the server could not be reached.
				btnOK.Visible = false;
				ResultFailure = PageString("ErrorUnableToConnect");
			}
		}

		#endregion
		//***********************************************************************************************
		//*  Event:  tvFtpFileBrowser_NodeExpand()
		//*  
		//*  Description: This function occurs when the user clicks on the expand node.  It loads the
		//*  	folders and files of the expanded folder from the FTP server.
		//***********************************************************************************************
		private void tvFtpFileBrowser_NodeExpand(object o, Telerik.WebControls.RadTreeNodeEventArgs e)
		{
			// Starts empty, so a failed listing adds no children but the node is still marked
			// expanded.
			FtpResource[] ftpElements = new FtpResource[0];
			try
			{
				// The node value is decoded here because folder values are stored HtmlEncoded when
				// their nodes are added below.
				var ftp = new FtpResourceRetriever(ServerAddress, Port, UserName, Password, Server.HtmlDecode(e.NodeClicked.Value));
				ftpElements = ftp.GetDirectoryElements();
			}
			catch
			{
			}

			// Folders are added first, so they appear above files in the expanded node.
			var directories = ftpElements.Where(r => r is FtpDirectory);
			foreach (FtpDirectory directory in directories)
			{
				RadTreeNode newChildNode = new RadTreeNode();
				newChildNode.Text = directory.name;
				newChildNode.ImageUrl = folderImageUrl;
				// Each folder node is expandable and calls back to this handler with its own full
				// path.
				newChildNode.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
				newChildNode.Value = Server.HtmlEncode(directory.fullPath);
				e.NodeClicked.Nodes.Add(newChildNode);
			}

			{
				var files = ftpElements.Where(r => r is FtpFile);
				foreach (FtpFile file in files)
				{
					RadTreeNode newChildNode = new RadTreeNode();
					newChildNode.Text = file.name;
					newChildNode.ImageUrl = file.GetImageFile();
					// The folder's value, encoded once already.
					newChildNode.Value = e.NodeClicked.Value;
					e.NodeClicked.Nodes.Add(newChildNode);
				}

				// Set after the children are added, and also when the folder turned out to be
				// empty.
				e.NodeClicked.Expanded = true;
			}
		}
	}
}
