/*
 * Shows a popup tree of the current user's site directories and files for the date range given in
 * the dtStart and dtEnd query strings. The first request lists the root "/". Expanding a node
 * makes a server-side callback that lists the children of that node's path and adds them beneath
 * it. At each level, directories are added before files.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SmarterStats.Config;
using Telerik.WebControls;

using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace SSWeb.Client.Popups {
    public class frmSiteFileBrowser : HelperClasses.CustomPage
    {
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
        protected EvbeDex.Web.Controls.ButtonBarIcon btnOK;
        protected Telerik.WebControls.RadTreeView tvSiteBrowser;

        string folderImageUrl = "folder.gif";

        private int _serverId = -1;
        private int ServerId
        {
            get
            {
                if(_serverId == -1)
                    int.TryParse(Request.QueryString["serverId"] ?? "", out _serverId);
                return _serverId;
            }
        }

        /// <summary>
        /// MinValue means not yet parsed. The first read parses the query string value, and
        /// DateTime.Parse throws when that value is missing or not a date.
        /// </summary>
        private DateTime _dateStart = DateTime.MinValue;
        private DateTime _dateEnd = DateTime.MinValue;
        private DateTime DateStart
        {
            get
            {
                if (_dateStart == DateTime.MinValue)
                    _dateStart = DateTime.Parse(Request.QueryString["dtStart"]);
                return _dateStart;
            }
        }
        private DateTime DateEnd
        {
            get
            {
                if (_dateEnd == DateTime.MinValue)
                    _dateEnd = DateTime.Parse(Request.QueryString["dtEnd"]);
                return _dateEnd;
            }
        }

        private ConfigSite _site;
        private ConfigSite Site
        {
            get
            {
                if (_site == null)
                    _site = ConfigSite.GetOne(this.CurrentUser.SiteID);
                return _site;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            tvSiteBrowser.NodeExpand += new Telerik.WebControls.RadTreeView.RadTreeViewEventHandler(tvSiteBrowser_NodeExpand);
            this.Load += new EventHandler(Page_Load);
            base.OnInit(e);
        }
        
        protected void Page_Load(object sender, EventArgs e)
        {            
			if(!IsPostBack)
			{
                // Setup and the root listing run only on the first request; deeper levels arrive
                // through NodeExpand.
                EvbeDex.Web.RadHelper.Setup(tvSiteBrowser, this.Page);
                SetupSiteBrowserTree();
            }
        }

        private void SetupSiteBrowserTree()
        {
            // Node text and values are HTML-encoded. A directory's value keeps a trailing "/" so
            // that, once decoded in the expand handler, it can be passed straight back as the path
            // to list.
            var resources = SiteResource.GetDirectoryElements("/", this.CurrentUser.SiteID, this.DateStart, this.DateEnd);

            foreach (SiteResource resource in resources.Where(s => s is SiteDirectory))
            {
                RadTreeNode node = new RadTreeNode();
                node.Text = HttpUtility.HtmlEncode(resource.name);
                node.ImageUrl = this.folderImageUrl;
                node.ExpandMode = ExpandMode.ServerSideCallBack;
                node.Value = HttpUtility.HtmlEncode(resource.fullPath + "/");
                
                tvSiteBrowser.Nodes.Add(node);
            }

            foreach (SiteResource resource in resources.Where(s => s is SiteFile))
            {
                string iconFilename = resource.GetImageFile();

                RadTreeNode node = new RadTreeNode();
                node.Text = HttpUtility.HtmlEncode(resource.name);
                // An empty icon name from GetImageFile falls back to the spacer image.
                node.ImageUrl = iconFilename.Length == 0 ? "TreeSpacer.gif" : iconFilename;
                node.ExpandMode = ExpandMode.ServerSideCallBack;
                node.Value = HttpUtility.HtmlEncode(resource.fullPath);

                tvSiteBrowser.Nodes.Add(node);
            }
        }

        /// <summary>
        /// Lists the children of the clicked node's decoded path for the same user site and date
        /// range as the root. Directories are added under it first, then files, and the node is
        /// marked expanded so the new children show.
        /// </summary>
        private void tvSiteBrowser_NodeExpand(object o, RadTreeNodeEventArgs e)
        {
            var resources = SiteResource.GetDirectoryElements(HttpUtility.HtmlDecode(e.NodeClicked.Value), this.CurrentUser.SiteID, this.DateStart, this.DateEnd);

            foreach (SiteResource resource in resources.Where(s => s is SiteDirectory))
            {
                RadTreeNode node = new RadTreeNode();
                node.Text = HttpUtility.HtmlEncode(resource.name);
                node.ImageUrl = this.folderImageUrl;
                node.ExpandMode = ExpandMode.ServerSideCallBack;
                node.Value = HttpUtility.HtmlEncode(resource.fullPath + "/");
                e.NodeClicked.Nodes.Add(node);
            }

            foreach (SiteResource resource in resources.Where(s => s is SiteFile))
            {
                string iconFilename = resource.GetImageFile();

                RadTreeNode node = new RadTreeNode();
                node.Text = HttpUtility.HtmlEncode(resource.name);
                node.ImageUrl = iconFilename.Length == 0 ? "TreeSpacer.gif" : iconFilename;
                node.ExpandMode = ExpandMode.ServerSideCallBack;
                node.Value = HttpUtility.HtmlEncode(resource.fullPath);
                e.NodeClicked.Nodes.Add(node);
            }

            e.NodeClicked.Expanded = true;
        }
    }
}
