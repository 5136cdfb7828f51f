using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// Page links for a HyperGrid. A link posts back its page index; the pager then raises
	/// PageChanged and the RegenerateGrid event of the grid named by HyperGridControl (its ID or
	/// ClientID), whose handler binds the page at StartIndex.
	/// </summary>
	[ToolboxData("<{0}:HyperPager runat=\"server\" />")]
	public class HyperPager : WebControl, IPostBackEventHandler
	{
		#region embedded members

		public class PageChangedEventArgs : EventArgs
		{
		}
		public delegate void PageChangedEventHandler(object sender, PageChangedEventArgs args);

		#endregion

		public event PageChangedEventHandler PageChanged;

		public string HyperGridControl
		{
			get { return ViewState["HyperGridControl"] as string ?? ""; }
			set { ViewState["HyperGridControl"] = value; }
		}

		/// <summary>
		/// The zero-based page shown; kept across postbacks.
		/// </summary>
		public int CurrentPageIndex
		{
			get { return (int)(ViewState["CurrentPageIndex"] ?? 0); }
			set { ViewState["CurrentPageIndex"] = value; }
		}

		public int ItemsPerPage
		{
			get { return (int)(ViewState["ItemsPerPage"] ?? 20); }
		}

		public int TotalItems
		{
			get { return (int)(ViewState["TotalItems"] ?? 0); }
		}

		public int PageCount
		{
			get { return Math.Max(1, (TotalItems + ItemsPerPage - 1) / ItemsPerPage); }
		}

		/// <summary>
		/// The index of the first item of the current page.
		/// </summary>
		public int StartIndex
		{
			get { return CurrentPageIndex * ItemsPerPage; }
		}

		/// <summary>
		/// Sets the page size and item count; a current page past the last one becomes the last.
		/// </summary>
		public void SetupPageLimits(int itemsPerPage, int totalItems)
		{
			ViewState["ItemsPerPage"] = itemsPerPage;
			ViewState["TotalItems"] = totalItems;
			if (CurrentPageIndex >= PageCount)
				CurrentPageIndex = PageCount - 1;
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			CurrentPageIndex = int.Parse(eventArgument);
			if (PageChanged != null)
				PageChanged(this, new PageChangedEventArgs());
			HyperGrid grid = FindGrid(Page, HyperGridControl);
			if (grid != null)
				grid.OnRegenerateGrid();
		}

		private static HyperGrid FindGrid(Control parent, string id)
		{
			if (parent == null || id.Length == 0)
				return null;
			foreach (Control c in parent.Controls)
			{
				if (c is HyperGrid && (c.ID == id || c.ClientID == id))
					return (HyperGrid)c;
				HyperGrid grid = FindGrid(c, id);
				if (grid != null)
					return grid;
			}
			return null;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Page.ClientScript.GetPostBackEventReference(this, "");
		}

		/// <summary>
		/// Previous, the page numbers (the current one unlinked) and next.
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			int current = CurrentPageIndex;
			RenderLink(writer, current - 1, "&laquo;", current > 0);
			for (int i = 0; i < PageCount; i++)
				RenderLink(writer, i, (i + 1).ToString(), i != current);
			RenderLink(writer, current + 1, "&raquo;", current < PageCount - 1);
		}

		private void RenderLink(HtmlTextWriter writer, int page, string text, bool enabled)
		{
			if (enabled)
				writer.Write("<a href=\"{0}\" class=\"PagerLink\">{1}</a> ", HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, page.ToString())), text);
			else
				writer.Write("<span class=\"PagerCurrent\">{0}</span> ", text);
		}
	}
}
