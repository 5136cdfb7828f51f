using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// The data-bound grid of the list screens: a header of sortable column titles and one row per
	/// data item. Rows are selected in the browser (click, ctrl/shift click, the checkbox column);
	/// the ids of the selected rows come back in CheckedRows. The client object is a script
	/// variable named by ClientID.
	/// </summary>
	[ToolboxData("<{0}:HyperGrid runat=\"server\" />")]
	public class HyperGrid : DataBoundControl, IPostBackEventHandler
	{
		#region embedded members

		public class SortChangedEventArgs : EventArgs
		{
			public string SortString;

			public SortChangedEventArgs(string sortString)
			{
				SortString = sortString;
			}
		}
		public delegate void SortChangedEventHandler(object sender, SortChangedEventArgs args);
		public delegate void RegenerateGridEventHandler(object sender, EventArgs args);

		/// <summary>
		/// Client behaviour switches. With UseAutoSelect the first row is selected when no other is.
		/// </summary>
		public class ClientSettings
		{
			public bool UseAutoSelect = false;
		}

		/// <summary>
		/// One bound row as rendered: its id, URLs, flag classes and cells.
		/// </summary>
		private class GridRow
		{
			public string Id;
			public List<string> Urls = new List<string>();
			public string Css = "";
			public List<string> Cells = new List<string>();
		}

		#endregion

		/// <summary>
		/// Raised by a header click, with the column's next sort string (e.g. "name desc").
		/// </summary>
		public event SortChangedEventHandler SortChanged;
		/// <summary>
		/// Raised when the grid must be bound again, e.g. after its pager moved to another page.
		/// </summary>
		public event RegenerateGridEventHandler RegenerateGrid;

		public List<HGDataColumn> Columns = new List<HGDataColumn>();
		public string SortString = "";
		public string SortUpImg = "";
		public string SortDownImg = "";
		public HGUrlColumn SingleClickUrlColumn;
		public HGUrlColumn DoubleClickUrlColumn;
		public HGUrlColumn PreviewUrlColumn;
		public HGFlagsColumn FlagsColumn;
		/// <summary>
		/// Names of page script functions: the preview one gets (url, row) when a row is clicked,
		/// the right click one the mouse event, the double click one (url, row), the Delete key one
		/// nothing.
		/// </summary>
		public string PreviewPaneCallback
		{
			get { return ViewState["PreviewPaneCallback"] as string ?? ""; }
			set { ViewState["PreviewPaneCallback"] = value; }
		}
		public string RightClickCallback
		{
			get { return ViewState["RightClickCallback"] as string ?? ""; }
			set { ViewState["RightClickCallback"] = value; }
		}
		public string DoubleClickCallback
		{
			get { return ViewState["DoubleClickCallback"] as string ?? ""; }
			set { ViewState["DoubleClickCallback"] = value; }
		}
		public string DeleteKeyCallback
		{
			get { return ViewState["DeleteKeyCallback"] as string ?? ""; }
			set { ViewState["DeleteKeyCallback"] = value; }
		}
		public bool UseAutoFocus = true;
		public bool FastRender = false;
		public bool DragDropEnabled = false;
		public int DragDropColumn = -1;
		public string DragMultipleText = "";
		/// <summary>
		/// The ids of the rows bound in this request, in order.
		/// </summary>
		public List<string> rowIds = new List<string>();

		protected List<string> _CheckedRows;
		protected bool checkedItemsFromPostBack = false;
		protected int _selectedIndex = -1;
		protected Dictionary<HGDataColumn, string> columnClasses = new Dictionary<HGDataColumn, string>();
		protected ClientSettings csinstance = new ClientSettings();

		private List<GridRow> _rows = new List<GridRow>();
		private bool _bound = false;
		private static string _script;
		/// <summary>
		/// Separates the ids in the SelectedIDs field; the client script joins with the same.
		/// </summary>
		private static string[] itemSep = new string[] { ",,.,," };

		/// <summary>
		/// The ids of the rows selected in the browser, read from the posted SelectedIDs field when
		/// first asked for.
		/// </summary>
		public List<string> CheckedRows
		{
			get
			{
				if (_CheckedRows == null)
				{
					_CheckedRows = new List<string>();
					string posted = HttpContext.Current == null ? null : HttpContext.Current.Request.Form[UniqueID + "SelectedIDs"];
					if (!string.IsNullOrEmpty(posted))
					{
						checkedItemsFromPostBack = true;
						_CheckedRows.AddRange(posted.Split(itemSep, StringSplitOptions.RemoveEmptyEntries));
					}
				}
				return _CheckedRows;
			}
		}

		public T AddColumn<T>(T col) where T : HGDataColumn
		{
			Columns.Add(col);
			return col;
		}

		public void QuickBind(IEnumerable data)
		{
			DataSource = data;
			DataBind();
		}

		/// <summary>
		/// One CSS class list per column: its CssClass, al/ac/ar for the alignment and nw for no wrap.
		/// </summary>
		protected void CalculateColumnClasses()
		{
			columnClasses = new Dictionary<HGDataColumn, string>();
			foreach (HGDataColumn col in Columns)
			{
				string c = col.CssClass ?? "";
				if (col.HorizontalAlign == HorizontalAlign.Left || col.HorizontalAlign == HorizontalAlign.Justify)
					c += " al";
				else if (col.HorizontalAlign == HorizontalAlign.Center)
					c += " ac";
				else if (col.HorizontalAlign == HorizontalAlign.Right)
					c += " ar";
				if (col.NoWrap)
					c += " nw";
				columnClasses[col] = c.Trim();
			}
		}

		protected override void PerformDataBinding(IEnumerable retrievedData)
		{
			base.PerformDataBinding(retrievedData);
			CalculateColumnClasses();
			_rows = new List<GridRow>();
			rowIds = new List<string>();
			_bound = true;
			if (retrievedData == null)
				return;
			int rowNum = 0;
			foreach (object dataItem in retrievedData)
			{
				GridRow row = new GridRow();
				if (FlagsColumn != null && FlagsColumn.IsNew(dataItem, ClientID, rowNum))
					row.Css += " New";
				if (FlagsColumn != null && FlagsColumn.IsDeleted(dataItem, ClientID, rowNum))
					row.Css += " Deleted";
				foreach (HGDataColumn col in Columns)
				{
					if (col is HGCheckBoxColumn)
						row.Id = (col as HGCheckBoxColumn).GetID(dataItem, ClientID, rowNum);
					// An app-relative URL ("~/Client/...") is resolved here: the browser can't follow it.
					if (col is HGUrlColumn)
					{
						string url = (col as HGUrlColumn).GetUrl(dataItem, row.Urls.Count);
						row.Urls.Add(url.StartsWith("~/") ? ResolveUrl(url) : url);
					}
					else if (col.Visible)
						row.Cells.Add(string.Format("<td class=\"{0}\">{1}</td>", columnClasses[col], col.RenderedString(dataItem, ClientID, rowNum)));
				}
				if (row.Id == null)
					row.Id = rowNum.ToString();
				rowIds.Add(row.Id);
				_rows.Add(row);
				rowNum++;
			}
		}

		/// <summary>
		/// The header row. A sortable title posts back its next sort string; the column the grid is
		/// sorted by shows SortUpImg (ascending) or SortDownImg (descending).
		/// </summary>
		protected void RenderHeader(MultiRenderer mr)
		{
			mr.NewLineForced();
			mr.Write("<tr class=\"{0}Header\">", CssClass);
			foreach (HGDataColumn col in Columns)
			{
				if (!col.Visible)
					continue;
				string style = "";
				if (!col.MinWidth.IsEmpty)
					style += "min-width:" + col.MinWidth + ";";
				if (!col.MaxWidth.IsEmpty)
					style += "max-width:" + col.MaxWidth + ";";
				string cls = columnClasses.ContainsKey(col) ? columnClasses[col] : "";
				if (col is HGCheckBoxColumn)
				{
					mr.Write("<th class=\"{0}\" style=\"{1}\"><input type=\"checkbox\" onclick=\"{2}.CheckAll(this.checked);\" /></th>", cls, style, ClientID);
					continue;
				}
				string title = HttpUtility.HtmlEncode(col.HeaderText);
				if (col.SortingEnabled && !string.IsNullOrEmpty(col.SortAsc))
				{
					string next = col.SortDefault;
					string img = null;
					if (string.Equals(SortString, col.SortAsc, StringComparison.OrdinalIgnoreCase))
					{
						next = col.SortDesc;
						img = SortUpImg;
					}
					else if (string.Equals(SortString, col.SortDesc, StringComparison.OrdinalIgnoreCase))
					{
						next = col.SortAsc;
						img = SortDownImg;
					}
					if (!string.IsNullOrEmpty(img))
						title += string.Format(" <img src=\"{0}\" alt=\"\" />", HttpUtility.HtmlAttributeEncode(img));
					mr.Write("<th class=\"{0} sortable\" style=\"{1}cursor:pointer;\" onclick=\"{2}\">{3}</th>", cls, style, HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackEventReference(this, next)), title);
				}
				else
					mr.Write("<th class=\"{0}\" style=\"{1}\">{2}</th>", cls, style, title);
			}
			mr.Write("</tr>");
		}

		/// <summary>
		/// The whole grid: a focusable wrapper, the table with header and rows, and the hidden
		/// SelectedIDs field. Each row carries its id and URLs for the client script.
		/// </summary>
		protected virtual void DoMultiRender(MultiRenderer mr)
		{
			CalculateColumnClasses();
			mr.Write("<style type=\"text/css\">.al{text-align:left}.ac{text-align:center}.ar{text-align:right}.nw{white-space:nowrap}tr.hgSel td{background-color:#cde3f7}</style>");
			mr.NewLineForced();
			mr.Write("<div id=\"{0}\" class=\"{1}Wrapper\" tabindex=\"0\" style=\"outline:none;\">", ClientID, CssClass);
			mr.NewLineForced();
			mr.Write("<table id=\"{0}Table\" class=\"{1}\" style=\"width:100%;border-collapse:collapse;\">", ClientID, CssClass);
			mr.Write("<thead>");
			RenderHeader(mr);
			mr.Write("</thead>");
			mr.NewLineForced();
			mr.Write("<tbody>");
			JavaScriptSerializer js = new JavaScriptSerializer();
			foreach (GridRow row in _rows)
			{
				mr.NewLineForced();
				mr.Write("<tr data-id=\"{0}\" data-urls=\"{1}\" class=\"{2}\" style=\"cursor:default;\">", HttpUtility.HtmlAttributeEncode(row.Id), HttpUtility.HtmlAttributeEncode(js.Serialize(row.Urls)), row.Css.Trim());
				foreach (string cell in row.Cells)
					mr.Write(cell);
				mr.Write("</tr>");
			}
			mr.NewLineForced();
			mr.Write("</tbody></table>");
			mr.NewLineForced();
			mr.Write("<input type=\"hidden\" id=\"{0}SelectedIDs\" name=\"{1}SelectedIDs\" value=\"\" />", ClientID, UniqueID);
			mr.NewLineForced();
			mr.Write("</div>");
		}

		/// <summary>
		/// Registers the client script and the client object. The grid's HTML is kept in view state
		/// when it was bound in this request, so a postback that does not bind it again shows the
		/// same rows.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Page.ClientScript.GetPostBackEventReference(this, "");
			if (_script == null)
			{
				using (StreamReader reader = new StreamReader(typeof(HyperGrid).Assembly.GetManifestResourceStream("EvbeDex.HyperControls.HyperGrid.js")))
					_script = reader.ReadToEnd();
			}
			if (_bound)
			{
				StringWriter sw = new StringWriter();
				DoMultiRender(new MultiRenderer(new HtmlTextWriter(sw)));
				ViewState["html"] = sw.ToString();
				ViewState["urlIx"] = new int[] { UrlIndex(SingleClickUrlColumn), UrlIndex(DoubleClickUrlColumn), UrlIndex(PreviewUrlColumn) };
			}
			ClientScriptProxy.Current.RegisterStartupScript(this, typeof(HyperGrid), "HyperGridScript", _script, true);
			ClientScriptProxy.Current.RegisterStartupScript(this, GetType(), ClientID + "Constructor", GenerateClientObject(), true);
		}

		private string GenerateClientObject()
		{
			if (csinstance.UseAutoSelect && _selectedIndex == -1)
				_selectedIndex = 0;
			int[] urlIx = ViewState["urlIx"] as int[] ?? new int[] { -1, -1, -1 };
			Dictionary<string, object> o = new Dictionary<string, object>();
			o["id"] = ClientID;
			o["single"] = urlIx[0];
			o["dbl"] = urlIx[1];
			o["preview"] = urlIx[2];
			o["selectedIndex"] = _selectedIndex;
			o["autoFocus"] = UseAutoFocus;
			o["checked"] = CheckedRows;
			return string.Format("var {0} = new HyperGrid({1}, {{preview: {2}, right: {3}, dbl: {4}, del: {5}}});", ClientID, new JavaScriptSerializer().Serialize(o), Callback(PreviewPaneCallback), Callback(RightClickCallback), Callback(DoubleClickCallback), Callback(DeleteKeyCallback));
		}

		private static int UrlIndex(HGUrlColumn col)
		{
			return col == null ? -1 : col.UrlColumnNum;
		}

		/// <summary>
		/// The function is looked up when called, so it may be defined after the grid.
		/// </summary>
		private static string Callback(string name)
		{
			return string.IsNullOrEmpty(name) ? "null" : "function(a, b) { return " + name + "(a, b); }";
		}

		protected override void Render(HtmlTextWriter writer)
		{
			string html = ViewState["html"] as string;
			if (html != null)
				writer.Write(html);
			else
				DoMultiRender(new MultiRenderer(writer));
		}

		/// <summary>
		/// A header click posts the new sort string.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			if (SortChanged != null)
				SortChanged(this, new SortChangedEventArgs(eventArgument));
		}

		internal void OnRegenerateGrid()
		{
			if (RegenerateGrid != null)
				RegenerateGrid(this, EventArgs.Empty);
		}
	}
}
