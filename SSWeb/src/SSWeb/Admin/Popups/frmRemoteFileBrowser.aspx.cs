/*
 * Shows a popup tree of the folders on a remote server, chosen by the serverId query-string value.
 * On first load the tree gets one node per directory at the starting level of the listing. Each
 * node expands through a server-side callback, which asks for that folder's entries and adds only
 * the directories beneath it, so files never appear at any level. Node text and values are
 * HTML-encoded, and the value is decoded again before it is passed back as a path.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SSWeb.HelperClasses;
using System.Collections.Generic;
using System.Linq;


namespace SSWeb.Admin.Popups
{
    public partial class frmRemoteFileBrowser : SSWeb.HelperClasses.CustomPage
    {
        /// <summary>
        /// Reads serverId from the query string once and keeps it in _serverId, where -1 means it
        /// has not been read yet. A missing or non-numeric value makes TryParse store 0, so later
        /// reads return 0 without parsing again.
        /// </summary>
        private int ServerId
        {
            get
            {
                if (_serverId == -1)
                {
                    int.TryParse(Request.QueryString["serverId"] ?? "", out _serverId);
                }
                return _serverId;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // The expand handler is attached on every request, not only on first load, because
            // expansions arrive as later callback requests after the tree was built.
            tvRemoteFolderBrowser.NodeExpand += new Telerik.WebControls.RadTreeView.RadTreeViewEventHandler(tvRemoteFolderBrowser_NodeExpand);
            this.Load += new System.EventHandler(this.Page_Load);
            base.OnInit(e);
        }

        private string folderImageUrl = "folder.gif";
        private int _serverId = -1;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                EvbeDex.Web.RadHelper.Setup(tvRemoteFolderBrowser, Page);
                SetupFolderBrowserTree();
            }
        }
        private void SetupFolderBrowserTree()
        {
            // The empty path asks for the starting level of the server's listing, and only
            // directory entries from it become nodes.
            HelperClasses.RemoteServerResource[] items = HelperClasses.RemoteServerResource.GetDirectoryElements(ServerId, "");
            Telerik.WebControls.RadTreeNode tn;
            foreach (HelperClasses.RemoteServerResource r in items)
            {
                if (r is HelperClasses.RemoteServerDirectory)
                {
                    tn = new Telerik.WebControls.RadTreeNode();
                    tn.Text = HttpUtility.HtmlEncode(r.Name);
                    tn.ImageUrl = folderImageUrl;
                    // ServerSideCallBack makes expanding the node raise NodeExpand, where its
                    // children are loaded on demand.
                    tn.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
                    // The node value is HTML-encoded. On expand, that value is decoded before it
                    // is used as the path.
                    tn.Value = HttpUtility.HtmlEncode(r.FullPath);
                    tvRemoteFolderBrowser.Nodes.Add(tn);
                }
            }
        }

        private void tvRemoteFolderBrowser_NodeExpand(object o, Telerik.WebControls.RadTreeNodeEventArgs args)
        {
            // The clicked node's Value holds the encoded full path set when the node was created,
            // so decoding gives back the original path; for example, a folder path stored as
            // 'A&amp;B' decodes to 'A&B'.
            RemoteServerResource[] items = RemoteServerResource.GetDirectoryElements(ServerId, HttpUtility.HtmlDecode(args.NodeClicked.Value));
            IEnumerable<RemoteServerResource> folders = items.Where(r => r is RemoteServerDirectory);
            Telerik.WebControls.RadTreeNode tn;
            foreach (RemoteServerDirectory r in folders)
            {
                tn = new Telerik.WebControls.RadTreeNode();
                tn.Text = HttpUtility.HtmlEncode(r.Name);
                tn.ImageUrl = folderImageUrl;
                tn.ExpandMode = Telerik.WebControls.ExpandMode.ServerSideCallBack;
                tn.Value = HttpUtility.HtmlEncode(r.FullPath);
                args.NodeClicked.Nodes.Add(tn);
            }
            // The node is marked expanded after its children are added. A folder with no
            // subdirectories ends up expanded but empty.
            args.NodeClicked.Expanded = true;
        }
    }
}
