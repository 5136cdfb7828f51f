/*
 * Extends DataGrid into a table whose data rows change CSS class on hover and navigate on click,
 * with a placeholder table when no data rows exist. Appearance and behaviour are configured
 * through view-state-backed HG_ properties. As rows are created, _grid_ItemCreated assigns
 * classes, click and hover handlers, and queues one script function per clickable row in
 * functionsToRender. OnPreRender then calls ManualRender, which registers the shared scripts, the
 * per-instance scripts and the queued row functions. Render uses the hasrecords flag set during
 * item creation to pick the base grid output or the hand-written empty table.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Globalization;
using EvbeDex.Common;
using System.Text;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// HoverGrid
	/// </summary>
	[DefaultProperty("ClassSetName"), ToolboxData("<{0}:HoverGrid runat=server></{0}:HoverGrid>")]
	public class HoverGrid : DataGrid
	{
		/// <summary>
		/// Set true by _grid_ItemCreated when any Item or AlternatingItem row is created, and reset
		/// by OnInit and DataBind; Render reads it to choose between normal grid output and the
		/// placeholder table.
		/// </summary>
		protected bool hasrecords;
		/// <summary>
		/// Gets one script function per clickable row during item creation; ManualRender emits it
		/// as one block in OnPreRender, so rows created after that point are not included.
		/// </summary>
		private StringBuilder functionsToRender = new StringBuilder();
		/// <summary>
		/// Running count of data rows seen by this control; each row's number keeps its nav
		/// function name distinct within the instance, e.g. the third row of instance "a" gets
		/// nava_3.
		/// </summary>
		private int id = 0;
		/// <summary>
		/// Parsed exclusion list, filled on the first data row so the string is parsed once per
		/// request rather than once per row.
		/// </summary>
		private int[] theseExclusions = null;

		/// <summary>
		/// Standard contructor
		/// </summary>
		public HoverGrid() : base()
		{
		}

		// HOVERGRID PROPERTIES ---------------------------------------------------------------
		/// <summary>
		/// Sets classes to *header, *footer, *item, and *altitem
		/// </summary>
		[
			Category("HoverGrid"),
			Description("Sets classes to *header, *footer, *item, and *altitem"),
			Bindable(true),
			DefaultValue("DataGrid")
		]
		public String HG_ClassSetName
		{
			get
			{
				// A null or empty view-state entry falls back to "DataGrid", the prefix that every
				// row class and the hover scripts build on.
				String x = (String)ViewState["_HG_ClassSetName"];
				return (x == null || x.Length==0) ? "DataGrid" : x;
			}
			set
			{
				if (value == null || value.Length==0)
					value = "DataGrid";
				ViewState["_HG_ClassSetName"] = value;
			}
		}
		
		/// <summary>
		/// Each hovergrid on a page must have a unique instance ID
		/// </summary>
		[
			Category("HoverGrid"),
			Description("Each hovergrid on a page must have a unique instance ID"),
			Bindable(true),
			DefaultValue("a")
		]
		public String HG_InstanceName
		{
			get
			{
				// The instance name goes into every generated function name and the per-instance
				// script key, so two grids on one page with the same name would share one
				// registered script block and one set of function names.
				String x = (String)ViewState["_HG_InstanceName"];
				return (x == null || x.Length == 0) ? "a" : x;
			}
			set
			{
				if (value == null || value.Length == 0)
					value = "a";
				ViewState["_HG_InstanceName"] = value;
			}
		}

		/// <summary>
		/// If the hovergrid contains clickable rows, this column in the dataset represents the URL
		/// </summary>
		[
			Category("HoverGrid"),
			Description("If the hovergrid contains clickable rows, this column in the dataset represents the URL"),
			Bindable(true),
			DefaultValue("")
		]
		public String HG_EditURLField
		{
			get
			{
				String x = (String)ViewState["_HG_EditURLField"];
				return (x == null || x.Length == 0) ? "" : x;
			}
			set
			{
				ViewState["_HG_EditURLField"] = value; 
			}
		}

		/// <summary>
		/// Text displayed when no items are available
		/// </summary>
		[
			Category("HoverGrid"),
			Description("Text displayed when no items are available"),
			Bindable(true),
			DefaultValue("@NoItemsInThisView")
		]
		public String HG_NoItemsInThisViewResourceKey
		{
			get
			{
				String x = (String)ViewState["_HG_NoItemsInThisViewResourceKey"];
				// Resolved through ResourceManager.GetGlobalResourceString in Render when the grid
				// has no data rows.
				return (x == null || x.Length == 0) ? "@NoItemsInThisView" : x;
			}
			set
			{
				ViewState["_HG_NoItemsInThisViewResourceKey"] = value; 
			}
		}

		/// <summary>
		/// Column indexes that are ignored (comma separated)
		/// </summary>
		[
			Category("HoverGrid"),
			Description("Column indexes that are ignored (comma separated)"),
			Bindable(true),
			DefaultValue("")
		]
		public String HG_ColumnExclusionIndexes
		{
			get
			{
				object x = ViewState["_HG_ColumnExclusionIndexes"];
				return (x == null) ? "" : (String)x;
			}
			set
			{
				ViewState["_HG_ColumnExclusionIndexes"] = value; 
			}
		}
	
		private int[] HG_ColumnExclusionIndexesVal
		{
			get
			{
				// Blank or whitespace yields an empty array; otherwise "0, 4" yields {0, 4}
				// because int.Parse accepts surrounding whitespace, while an empty entry such as
				// "1,,3" or a non-number throws FormatException.
				if (HG_ColumnExclusionIndexes == null || HG_ColumnExclusionIndexes.Trim().Length == 0)
					return new int[]{};
				string[] x = HG_ColumnExclusionIndexes.Split(',');
				int[] outp = new int[x.Length];
				for (int i=0; i < x.Length; i++)
					outp[i] = int.Parse(x[i], CultureInfo.InvariantCulture);
				return outp;
			}
		}
		
		/// <summary>
		/// If the hovergrid contains clickable rows, this is the window name of the target
		/// </summary>
		[
			Category("HoverGrid"),
			Description("If the hovergrid contains clickable rows, this is the window name of the target"),
			Bindable(true),
			DefaultValue("")
		]
		public String HG_EditURLTarget
		{
			get
			{
				String x = (String)ViewState["_HG_EditURLTarget"];
				return (x == null || x.Length == 0) ? "" : x;
			}
			set
			{
				ViewState["_HG_EditURLTarget"] = value; 
			}
		}

		/// <summary>
		/// Text displayed in status bar on hover
		/// </summary>
		[
			Category("HoverGrid"),
			Description("Text displayed in status bar on hover"),
			Bindable(true),
			DefaultValue("@ClickToEditItem")
		]
		public String HG_HoverMessageResourceKey
		{
			get
			{
				String x = (String)ViewState["_HG_HoverMessageResourceKey"];
				return (x == null || x.Length == 0) ? "@ClickToEditItem" : x;
			}
			set
			{
				ViewState["_HG_HoverMessageResourceKey"] = value; 
			}
		}
		
		/// <summary>
		/// a 'true' value will set border, padding, etc.
		/// </summary>
		[
			Category("HoverGrid"),
			Description("a 'true' value will set border, padding, etc."),
			Bindable(true),
			DefaultValue(true)
		]
		public bool HG_StandardSettings
		{
			get
			{
				object x = ViewState["_HG_StandardSettings"];
				// An absent entry means true, so standard settings and hover are on until set
				// otherwise.
				return (x == null) ? true : (bool)x;
			}
			set
			{
				ViewState["_HG_StandardSettings"] = value;
			}
		}

		/// <summary>
		/// a 'true' value will show a selection hover bar under cursor
		/// </summary>
		[
			Category("HoverGrid"),
			Description("a 'true' value will show a selection hover bar under cursor"),
			Bindable(true),
			DefaultValue(true)
		]
		public bool HG_HoverEnabled
		{
			get
			{
				object x = ViewState["_HG_HoverEnabled"];
				return (x == null) ? true : (bool)x;
			}
			set
			{
				ViewState["_HG_HoverEnabled"] = value;
			}
		}

		/// <summary>
		/// Overridden datagrid version of DataBind
		/// </summary>
		public override void DataBind()
		{
			// Cleared before binding so ItemCreated decides afresh whether the new data has rows;
			// an empty source leaves it false and Render writes the placeholder.
			hasrecords = false;
			base.DataBind();
		}
		/// <summary>
		/// standard OnInit override
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			hasrecords = false;
			// Wired in OnInit so it runs for items created by DataBind and for those DataGrid
			// rebuilds from view state on postback.
			this.ItemCreated += new DataGridItemEventHandler(_grid_ItemCreated);

			base.OnInit(e);
		}
		/// <summary>
		/// standard render override
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			CellPadding = 0;
			CellSpacing = 0;
			// If any data row was created the base grid renders; otherwise a hand-built table is
			// written with a header row, a message row and an optional footer, using the same
			// class-set suffixes.
			if (hasrecords == true)
			{
				base.Render(writer);
				return;
			}

			writer.WriteBeginTag("TABLE");
			writer.WriteAttribute("class", CssClass);
			writer.WriteAttribute("style", "border-collapse: collapse;");
			writer.WriteAttribute("cellspacing", CellSpacing.ToString(CultureInfo.InvariantCulture));
			if (BorderWidth.IsEmpty == false)
			{
				writer.WriteAttribute("border", BorderWidth.ToString(CultureInfo.InvariantCulture));
			}
			if (Width.IsEmpty == false)
			{
				writer.WriteAttribute("width", Width.ToString(CultureInfo.InvariantCulture));
			}
			writer.Write('>');

			// HEADER --------------------------------------------------------

			if (ShowHeader == true)
			{
				// If you are not showing the header, this will not actually render
				writer.WriteBeginTag("TR");
				writer.WriteAttribute("class", HG_ClassSetName + "Header");
				writer.WriteAttribute("align", "Left");
				writer.Write('>');
				writer.WriteBeginTag("TD");
				writer.WriteAttribute("style", "border: solid 0px white;");
				writer.Write('>');
				// Written without the trailing semicolon, so browsers must tolerate the entity as
				// "&nbsp".
				writer.Write("&nbsp");
				writer.WriteEndTag("TD");
				writer.WriteEndTag("TR");
			}

			// ITEM ----------------------------------------------------------
			// This is the standard no items error
			writer.WriteBeginTag("TR");
			// The message row takes the AltItem class so it is styled like an ordinary alternating
			// row.
			writer.WriteAttribute("class", HG_ClassSetName + "AltItem");
			writer.WriteAttribute("align", "Center");
			writer.Write('>');
			writer.WriteBeginTag("TD");
			writer.WriteAttribute("style", "border: solid 0px white;");
			writer.WriteAttribute("align", "Center");
			writer.Write('>');
			writer.Write(ResourceManager.GetGlobalResourceString(HG_NoItemsInThisViewResourceKey));
			writer.WriteEndTag("TD");
			writer.WriteEndTag("TR");

			// FOOTER --------------------------------------------------------
			if (ShowFooter == true || AllowPaging == true || AllowCustomPaging == true)
			{
				writer.WriteBeginTag("TR");
				writer.WriteAttribute("class", HG_ClassSetName + "Footer");
				writer.WriteAttribute("align", "Left");
				writer.Write('>');
				writer.WriteBeginTag("TD");
				writer.Write('>');
				writer.Write("&nbsp");
				writer.WriteEndTag("TD");
				writer.WriteEndTag("TR");
			}

			writer.WriteEndTag("TABLE");
		}

		/// <summary>
		/// Manually render the control
		/// </summary>
		private void ManualRender()
		{
			// Applied during OnPreRender, before any rendering takes place.
			if (HG_StandardSettings == true)
			{
				GridLines = GridLines.None;
				CellPadding = 3;
				CellSpacing = 0;
			}

			bool animationsEnabled = true;
			// A missing session, a null context or a non-bool value ends in the empty catch,
			// leaving animations on.
			try
			{
				if (HttpContext.Current.Session["enableAnimations"] != null)
					animationsEnabled = (bool)(HttpContext.Current.Session["enableAnimations"]);
			}
			catch
			{
			}

			if (HG_HoverEnabled == true)
			{
				// Keyed by type only, so this block is registered once per page however many grids
				// exist; the flag makes navNoEdit alert only on the first click, and SetClasses is
				// used by the animated hover handlers.
				this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "EvbeDex.Web.Controls.HoverGrid_RootScripts", string.Format(CultureInfo.InvariantCulture, "<script language=\"javascript\"><!--\r\n\tvar nav982764 = false;\r\n\tfunction navNoEdit()\r\n\t{{\r\n\t\tif (!nav982764) {{\r\n\t\t\talert('{0}');\r\n\t\t\tnav982764 = true;\r\n\t\t}}\r\n\t}}\r\n\tfunction SetClasses(node, classname) {{\r\n\t\tif (node.className != classname)\r\n\t\t\tnode.className = classname;\r\n\t}}\r\n\t// --></script>", "Items in this view cannot be edited"));

				string gotoString = "";
				// An empty target navigates the current window; "_new" or "_blank" in any case
				// opens an unnamed window; any other value opens or reuses a window of that name.
				if (HG_EditURLTarget.Length == 0)
					gotoString = "\tfunction gotodest" + HG_InstanceName + "(webpage) { window.location = webpage; } \r\n";
				else if (String.Compare(HG_EditURLTarget, "_new", true, CultureInfo.InvariantCulture) == 0
					|| String.Compare(HG_EditURLTarget, "_blank", true, CultureInfo.InvariantCulture) == 0)
					gotoString = "\tfunction gotodest" + HG_InstanceName + "(webpage) " +
						"\t{ " +
						"\t\tvar hWnd = window.open(webpage, \"\", \"\"); " +
						"\t\tif (hWnd != null)  " +
						"\t\t{ " +
						"\t\t\tif (hWnd.opener == null)  " +
						"\t\t\t{ " +
						"\t\t\t\thWnd.opener = self;  " +
						"\t\t\t\thWnd.location.href=webpage; " +
						"\t\t\t} " +
						"\t\t\thWnd.focus(); " +
						"\t\t} " +
						"\t} \r\n";
				else
					gotoString = "\tfunction gotodest" + HG_InstanceName + "(webpage) " +
						"\t{ " +
						"\t\tvar hWnd = window.open(webpage, \"" + HG_EditURLTarget + "\", \"\"); " +
						"\t\tif (hWnd != null)  " +
						"\t\t{ " +
						"\t\t\tif (hWnd.opener == null)  " +
						"\t\t\t{ " +
						"\t\t\t\thWnd.opener = self;  " +
						"\t\t\t\twindow.name = \"" + HG_EditURLTarget + "\";  " +
						"\t\t\t\thWnd.location.href=webpage; " +
						"\t\t\t} " +
						"\t\t\thWnd.focus(); " +
						"\t\t} " +
						"\t} \r\n";

				// Without animations the handlers only set and clear status text; with them
				// navover also switches to {Class}ItemHover, or {Class}ItemHoverNoClick when
				// HG_EditURLField is empty, and navout1 or navout2 restore the Item or AltItem
				// class given in ItemCreated, e.g. "DataGridItemHover".
				if (animationsEnabled == false)
				{
					this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "EvbeDex.Web.Controls.HoverGrid_RootScripts_" + HG_InstanceName, string.Format(CultureInfo.InvariantCulture, "<script language=\"javascript\"><!--\r\n\tfunction navout1_{0}(node) {{ window.status=''; }}\r\n\tfunction navout2_{0}(node) {{ window.status=''; }}\r\n\tfunction navover{0}(node) {{ window.status='{1}'; }} \r\n{2}\t// --> </script>", HG_InstanceName, JsEscape(ResourceManager.GetGlobalResourceString(HG_HoverMessageResourceKey)), gotoString));
				}
				else
				{
					this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "EvbeDex.Web.Controls.HoverGrid_RootScripts_" + HG_InstanceName, string.Format(CultureInfo.InvariantCulture, "<script language=\"javascript\"><!--\r\n\tfunction navout1_{0}(node) {{ window.status=''; SetClasses(node, '{1}Item'); }}\r\n\tfunction navout2_{0}(node) {{ window.status=''; SetClasses(node, '{1}AltItem'); }}\r\n\tfunction navover{0}(node) {{ window.status='{2}'; SetClasses(node, '{1}{3}'); }} \r\n{4}\t// --> </script>", HG_InstanceName, HG_ClassSetName, JsEscape(ResourceManager.GetGlobalResourceString(HG_HoverMessageResourceKey)), HG_EditURLField.Length > 0 ? "ItemHover" : "ItemHoverNoClick", gotoString));
				}
			}
			if (functionsToRender.Length > 0)
			{
				// Holds the nav functions that the onclick attributes set in _grid_ItemCreated
				// call by name.
				this.Page.ClientScript.RegisterClientScriptBlock(GetType(), "readurl" + HG_InstanceName, "<script language=\"javascript\"><!--\r\n" + functionsToRender.ToString() + "\t// --> </script>");
			}
		}

		/// <summary>
		/// Makes a value safe inside a single-quoted script string
		/// </summary>
		private static string JsEscape(string s)
		{
			if (s == null)
				return s;
			// Backslash is doubled first so later escapes are not doubled again; e.g. It's<b>
			// becomes It\'s\x3Cb>, and null is returned unchanged.
			return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n").Replace("<", "\\x3C");
		}

		/// <summary>
		/// Standard OnPreRender override
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			// CssClass is set from the class-set name before scripts are registered; ManualRender
			// depends on rows already having been created so that functionsToRender is filled.
			base.OnPreRender (e);
			
			CssClass = HG_ClassSetName;

			ManualRender();
		}

		/// <summary>
		/// Perform overhead actions as rows are created
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void _grid_ItemCreated(object sender, DataGridItemEventArgs e)
		{
			switch (e.Item.ItemType)
			{
				case ListItemType.Header:
					e.Item.HorizontalAlign = HorizontalAlign.Left;
					e.Item.CssClass = HG_ClassSetName + "Header";
					// Header cells and any WebControls inside them, such as sort links, take the
					// header class as well.
					foreach (TableCell tc in e.Item.Controls)
					{
						tc.CssClass = e.Item.CssClass;
						foreach(Object o in tc.Controls)
						{
							WebControl wc1 = o as WebControl;
							if (wc1 != null)
								wc1.CssClass = e.Item.CssClass;
						}
					}
					break;
				case ListItemType.Footer:
					e.Item.HorizontalAlign = HorizontalAlign.Left;
					e.Item.CssClass = HG_ClassSetName + "Footer";
					break;
				case ListItemType.Item:
					// Only Item and AlternatingItem set hasrecords; header, footer and pager rows
					// leave it unchanged.
					hasrecords = true;
					e.Item.HorizontalAlign = HorizontalAlign.Left;
					e.Item.CssClass = HG_ClassSetName + "Item";
					break;
				case ListItemType.AlternatingItem:
					hasrecords = true;
					e.Item.HorizontalAlign = HorizontalAlign.Left;
					e.Item.CssClass = HG_ClassSetName + "AltItem";
					break;
				default:
					break;
			}

			bool firstCell = false;
			int lastVisibleCell = 0;

			for (int i = 0; i < e.Item.Cells.Count; i++)
			{
				if (i >= Columns.Count || Columns[i].Visible == true)
				{
					e.Item.Cells[i].CssClass = "DataGridCell";
					if (firstCell == false)
					{
						firstCell = true;
						e.Item.Cells[i].CssClass = "DataGridCellFirst";
					}
					lastVisibleCell = i;
				}

			}
			// A row with one visible cell ends with Last replacing First; with none visible,
			// lastVisibleCell stays 0 and cell 0 is marked.
			e.Item.Cells[lastVisibleCell].CssClass = "DataGridCellLast";

			// add the onclick to the individual cells because it works in IE,
			// not just Mozilla or FF.  this would use less overhead somehow if i put
			// the JS on one <td> then had a configurable attribute to enable events
			// on other <td>s // however, would make it hard to add url by cell
			if (HG_HoverEnabled == true)
			{
				// Only data rows get hover and click handlers; header and footer rows keep just
				// their classes.
				if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
				{
					// Collapse column exclusions
					if (theseExclusions == null)
						theseExclusions = HG_ColumnExclusionIndexesVal;
					id++;

					String rowURL = "";
					if (HG_EditURLField.Length > 0)
					{
						try
						{
							// Works only for DataRowView items; a null DataItem, another item type
							// or a missing column lands in the empty catch, leaving the URL empty
							// so the row falls back to navNoEdit.
							rowURL = ((DataRowView)e.Item.DataItem).Row[HG_EditURLField].ToString();
						}
						catch
						{
						}
					}

					// Item and AltItem rows use different mouse-out functions so each returns to
					// its own class.
					e.Item.Attributes["onmouseover"] = "navover" + HG_InstanceName + "(this);";
					if (e.Item.ItemType == ListItemType.Item)
						e.Item.Attributes["onmouseout"] = "navout1_" + HG_InstanceName + "(this);";
					else if (e.Item.ItemType == ListItemType.AlternatingItem)
						e.Item.Attributes["onmouseout"] = "navout2_" + HG_InstanceName + "(this);";
					
					if (rowURL.Length > 0)
					{
						// Row 2 of instance "a" with URL x.aspx?n=O'Neil produces "function
						// nava_2() { gotodesta('x.aspx?n=O%27Neil'); }"; quotes become %27 before
						// JsEscape runs, so they never reach the script as \'.
						functionsToRender.AppendFormat(
							"\tfunction nav{2}_{1}() {{ gotodest{2}('{0}'); }}\r\n", JsEscape(rowURL.Replace("'", "%27")), id, HG_InstanceName);

						for (int i = 0; i < e.Item.Cells.Count; i++)
						{
							// HG_ColumnExclusionIndexes
							bool excluded = false;
							// Excluded cells get no onclick; excluded indexes beyond the row's
							// cell count never match and have no effect.
							foreach (int j in theseExclusions)
								if (i == j)
									excluded = true;

							if (excluded == false)
								e.Item.Cells[i].Attributes["onclick"] = string.Format(CultureInfo.InvariantCulture, "nav{1}_{0}();", id, HG_InstanceName);
						}
					}
					else
					{
						// Rows without a URL still get click handlers, which show the one-time
						// cannot-edit alert.
						for (int i = 0; i < e.Item.Cells.Count; i++)
						{
							bool excluded = false;
							foreach (int j in theseExclusions)
								if (i == j)
									excluded = true;

							if (excluded == false)
								e.Item.Cells[i].Attributes["onclick"] = "navNoEdit();";
						}
					}

				}
			}
		}
	}
}
