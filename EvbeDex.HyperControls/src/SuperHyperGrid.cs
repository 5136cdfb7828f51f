/*
 * Renders a scrolling grid whose rows travel to the browser as JSON and are drawn by a client
 * script, and reads the browser's selection and scroll state back on postback. PerformDataBinding
 * turns each data item into a SuperHyperRow and stores the result in Data. At pre-render,
 * GenerateConstructor serializes Data and the grid options into a startup script that builds the
 * client SuperHyperGrid object. DoMultiRender writes only the table frame and hidden inputs. On
 * the next postback, OnLoad reads the SelectedIDs and ScrollPos inputs to rebuild the checked
 * rows, selected index, scroll position and visible row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Common;
using System.Web.Script.Serialization;

namespace EvbeDex.HyperControls
{
    [ToolboxData("<{0}:SuperHyperGrid runat=\"server\" />")]

    public class SuperHyperGrid : HyperGrid
    {
        /// <summary>
        /// Row the client reported as visible, taken from the third value of the posted ScrollPos
        /// field. It stays 0 when nothing is posted.
        /// </summary>
        public int VisibleRow = 0;
        /// <summary>
        /// Scroll position passed to the client constructor. It stays -1 unless OnLoad parses one
        /// from the post.
        /// </summary>
        private int ScrollPos = -1;
        /// <summary>
        /// StartRow and TotalRows use -1 as a not-set marker, and PerformDataBinding throws unless
        /// both are assigned. StartRow is the row number given to the first bound item.
        /// </summary>
        public int StartRow = -1;
        /// <summary>
        /// Total row count across all pages. It goes into both the constructor call and the JSON
        /// data.
        /// </summary>
        public int TotalRows = -1;
        /// <summary>
        /// Rows built by the last data binding. While this is null, GetJsonData returns the script
        /// literal null instead.
        /// </summary>
        public SuperHyperData Data;
		/// <summary>
		/// Inserted unquoted into the constructor call, so it must read as a script expression.
		/// WebServiceKey, by contrast, is placed inside quotes.
		/// </summary>
		public string WebService;
		public string WebServiceKey = "";
        public string SessionKey;
        public string CounterLabelID = "";
        /// <summary>
        /// Copied into each SuperHyperData at binding time.
        /// </summary>
        public string dirtyKey = "";
		/// <summary>
		/// Shift-click range ends and the check-all flag parsed from the posted SelectedIDs value.
		/// They are written back into the constructor script.
		/// </summary>
		string shiftStart = "";
		string shiftEnd = "";
		bool checkAll = false;
		/// <summary>
		/// OnLoad calls this with the posted range ends and the check-all flag, and treats the
		/// returned list as the IDs that selection covers. It is invoked without a null check
		/// whenever a post carries a range or check-all, so it must be assigned before load.
		/// </summary>
		public delegate List<string> GetUidsDelegate(string shiftStart, string shiftEnd, bool all);
		/// <summary>
		/// Holds only the explicitly checked IDs, without range expansion. PerformDataBinding sends
		/// this list to the client as checkedRows.
		/// </summary>
		List<string> _actualCheckedRows = new List<string>();

		public GetUidsDelegate GetUidsFunc;

		/// <summary>
		/// partSep splits the posted SelectedIDs value into its parts, and itemSep splits the IDs
		/// within a part.
		/// </summary>
		private static string[] partSep = new string[] { "::|::" };
		private static string[] itemSep = new string[] { ",,.,," };

        protected override void OnPreRender(EventArgs e)
        {
            // Binds as the base pre-render would; HyperGrid's pre-render is not run, because it
            // registers a HyperGrid client object under this grid's constructor key first.
            EnsureDataBound();
            // The embedded client script is registered before the constructor that uses it. Keying
            // the startup script by ClientID gives each grid on a page its own entry.
            ClientScriptProxy.Current.RegisterClientScriptResource(this, this.GetType(), "EvbeDex.HyperControls.SuperHyperGrid.js");
            ClientScriptProxy.Current.RegisterStartupScript(this, this.GetType(), this.ClientID + "Constructor", GenerateConstructor(), true);
        }
        protected override void OnLoad(EventArgs e) {
            this._CheckedRows = new List<string>();
            // This key matches the name attribute of the hidden SelectedIDs input written by
            // DoMultiRender.
            string selectedIds = Page.Request.Form[UniqueID + "SelectedIDs"];
			if (selectedIds.HasValue()) {
                this.checkedItemsFromPostBack = true;
				// The parts are: explicit IDs, range start and end, IDs excluded from the range,
				// and the check-all flag. For "a,,.,,b::|::x,,.,,y::|::c::|::false" this yields
				// checked a and b, range x to y, exclusion c, and checkAll false. A value with
				// fewer than four parts throws when a missing part is indexed, and bool.Parse
				// throws on any fourth part other than true or false.
				string[] selectionParts = selectedIds.Split(partSep, StringSplitOptions.None);

				string[] ids = selectionParts[0].Split(itemSep, StringSplitOptions.RemoveEmptyEntries);

				foreach (string id in ids) {
					_CheckedRows.Add(id);
				}

				// Empty entries are kept here, so an empty range arrives as ",,.,," with start and
				// end both "". A part without the separator makes ids[1] throw.
				ids = selectionParts[1].Split(itemSep, StringSplitOptions.None);

				shiftStart = ids[0];
				shiftEnd = ids[1];
				checkAll = bool.Parse(selectionParts[3]);
			    List<string> rangeCheckedRows;
				// With no range and no check-all there is nothing to expand, and GetUidsFunc is
				// not called.
				if (shiftStart == "" && shiftEnd == "" && checkAll == false)
					rangeCheckedRows = new List<string>();
				else
					rangeCheckedRows = GetUidsFunc(shiftStart, shiftEnd, checkAll);

				// This snapshot is taken before the range IDs are merged in, so _actualCheckedRows
				// keeps only the explicit checks.
				_actualCheckedRows = new List<string>(_CheckedRows);

				ids = selectionParts[2].Split(itemSep, StringSplitOptions.RemoveEmptyEntries);

				// Each excluded ID removes one occurrence from the range list. Continuing the
				// example, if GetUidsFunc returns x, c, y, removing c leaves x and y, and
				// _CheckedRows ends as a, b, x, y.
				foreach (string id in ids) {
					if (rangeCheckedRows.Contains(id))
						rangeCheckedRows.Remove(id);	
				}

				_CheckedRows.AddRange(rangeCheckedRows);

			}
			
            string scrollPosField = Page.Request.Form[UniqueID + "ScrollPos"];
            if (scrollPosField.HasValue()) {
                // The value is index,scroll,visibleRow: "3,120,5" sets _selectedIndex to 3,
                // ScrollPos to 120 and VisibleRow to 5. A bad first value leaves _selectedIndex
                // unchanged. In the second block, a bad third value still keeps a ScrollPos parsed
                // just before it.
                string[] posVals = scrollPosField.Split(',');
                try {
                    _selectedIndex = int.Parse(posVals[0]);
                }
                catch {
                }
                try {
                    ScrollPos = int.Parse(posVals[1]);
                    VisibleRow = int.Parse(posVals[2]);
                }
                catch {
                }
            }
            // The base load runs last, after the posted selection and scroll state are stored.
            base.OnLoad(e);
        }
        // Serializes the grid data and returns it as a JSON object.
        public string GetJsonData() {
            // The literal null is returned when nothing is bound, so the script's dataSource still
            // receives a valid value.
            string data = "null";
            if (this.Data != null) {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                data = serializer.Serialize(Data);
            }
            return data;
        }
        protected string GenerateConstructor() {
			// In this string.Format template, doubled braces are literal script braces.
			// Placeholder numbers do not follow the call order ({4}, the column count, is the
			// third argument), so a new argument needs both a template slot and a matching
			// position in the Format list. The grid is created on Sys.Application init, and
			// AutoSelect runs from a timer after the constructor returns.
			string Func = @"
			var {0} = null;
			function LoadFunc{0}() {{
				var dataSource = {6};
				{0} = new SuperHyperGrid('{0}', {1}, {4}, {2}, '{3}', '{5}', dataSource, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, '{17}', {18}, {19}, '{20}', {21}, '{22}', '{23}', {24}, '{25}', {26});
				dataSource = null;
				window.setTimeout(function(){{{0}.AutoSelect();}},1);
			}}
			Sys.Application.add_init(LoadFunc{0});
";

            // colnum and colWidths count visible columns only, matching the col elements that
            // RenderColgroups writes for each table.
            int colnum = 0;
            List<ColumnWidth> colWidths = new List<ColumnWidth>();
            foreach (HGDataColumn col in this.Columns) {
                if (col.Visible == true) {
                    colnum++;
                    // Width units are truncated to int. percent follows MaxWidth's unit type only;
                    // MinWidth's type is not checked.
                    colWidths.Add(new ColumnWidth {
                        min = (int)col.MinWidth.Value,
                        max = (int)col.MaxWidth.Value,
                        percent = col.MaxWidth.Type == UnitType.Percentage,
                        locked = col.LockedWidth
                    });
                }
            }
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string colWidthsSerial = serializer.Serialize(colWidths);
            string data = GetJsonData();

            // Column indexes default to -1 and callbacks to the script literal null when not
            // configured. Configured callback names are inserted unquoted, as script references.
            int singleClickIx = -1;
            if (SingleClickUrlColumn != null)
                singleClickIx = SingleClickUrlColumn.UrlColumnNum;

            int doubleClickIx = -1;
            if (DoubleClickUrlColumn != null)
                doubleClickIx = DoubleClickUrlColumn.UrlColumnNum;

            int previewClickIx = -1;
            if (PreviewUrlColumn != null)
                previewClickIx = PreviewUrlColumn.UrlColumnNum;

            string dblCallback = "null";
            if (!String.IsNullOrEmpty(DoubleClickCallback))
                dblCallback = DoubleClickCallback;

            string prevCallback = "null";
            if (!String.IsNullOrEmpty(PreviewPaneCallback))
                prevCallback = PreviewPaneCallback;

            string rightCallback = "null";
            if (!String.IsNullOrEmpty(RightClickCallback))
                rightCallback = RightClickCallback;

            string delCallback = "null";
            if (!String.IsNullOrEmpty(DeleteKeyCallback))
                delCallback = DeleteKeyCallback;

			// If using autoselect and no other row is selected, use the first
            if (this.csinstance.UseAutoSelect && _selectedIndex == -1)
                _selectedIndex = 0;

			// *Just in case*, not exceedingly likely in most circumstances
			// If there is any row to be checked, don't select any other rows
			// aka, overrides autoselect
			if (this.CheckedRows.Count > 0)
				_selectedIndex = -1;

            // Booleans are lowercased so they read as script true and false. Among the quoted
            // strings, only DragMultipleText, shiftStart and shiftEnd pass through
            // TextHelper.EscapeString.
            return string.Format(Func
                ,this.ClientID
                ,this.TotalRows
                ,WebService
                ,WebServiceKey
                ,colnum
                ,LoadingText
                ,data
                ,singleClickIx
                ,doubleClickIx
                ,previewClickIx
                ,prevCallback
                ,_selectedIndex
                ,rightCallback
                ,dblCallback
                ,delCallback
                ,DragDropEnabled.ToString().ToLowerInvariant()
                ,DragDropColumn
                ,TextHelper.EscapeString(DragMultipleText)
                ,FastRender.ToString().ToLowerInvariant()
                ,UseAutoFocus.ToString().ToLowerInvariant()
                ,SessionKey
                ,ScrollPos
                ,TextHelper.EscapeString(shiftStart)
                ,TextHelper.EscapeString(shiftEnd)
                ,checkAll.ToString().ToLowerInvariant()
                ,CounterLabelID
                ,colWidthsSerial
                );
        }
		private string _loadingText = null;
		public string LoadingText {
			get {
				if (_loadingText.HasValue())
					return _loadingText;
				return ResourceManager.GetGlobalResourceString("@Loading");
			}
			set { _loadingText = value; }
		}

        protected override void PerformDataBinding(IEnumerable retrievedData) {
            // Both -1 markers must be replaced before binding: rows are numbered from StartRow,
            // and TotalRows goes into the JSON.
            if ((this.StartRow == -1) || (this.TotalRows == -1)) {
                throw (new Exception("StartRow, TotalRows must be specified before data binding!"));
            }

            // NoWrap is set on each column before CalculateColumnClasses runs, which must happen
            // first because the cell loop below reads columnClasses.
            foreach (HGDataColumn col in this.Columns) {
                col.NoWrap = true;
            }
            this.CalculateColumnClasses();

            int datanum = 0;
            // A null result skips binding and leaves Data as it was.
            if (retrievedData != null) {
                SuperHyperData data = new SuperHyperData();
                data.dirtyKey = this.dirtyKey;
                data.checkedRows = _actualCheckedRows.ToArray();
                data.totalRows = this.TotalRows;
                List<SuperHyperRow> rows = new List<SuperHyperRow>();
                foreach (object dataItem in retrievedData) {
                    SuperHyperRow row = new SuperHyperRow();
                    // Row numbers are absolute: with StartRow 100, the third item gets 102.
                    row.rowNumber = this.StartRow + datanum;
                    if (FlagsColumn != null && FlagsColumn.IsNew(dataItem, this.ClientID, datanum))
                        row.n = true;
                    if (FlagsColumn != null && FlagsColumn.IsDeleted(dataItem, this.ClientID, datanum))
                        row.d = true;

                    List<SuperHyperColumn> columns = new List<SuperHyperColumn>();
                    List<string> urls = new List<string>();
                    int urlnum = 0;
                    foreach (HGDataColumn col in this.Columns) {
                        SuperHyperColumn scol = new SuperHyperColumn();
                        // A checkbox column supplies the row's uid and emits only a bare checkbox
                        // as its cell HTML. If there are several checkbox columns, the last one's
                        // ID is kept.
                        if (col is HGCheckBoxColumn) {
                            row.uid = (col as HGCheckBoxColumn).GetID(dataItem, ClientID, datanum);
                            scol.v = "<input type=checkbox />";
                        }
                        else if (col is HGUrlColumn) {
                            // URL columns add to row.urls in column order, numbered by urlnum.
                            // Their cell value is never set, yet a visible URL column still adds
                            // an empty cell.
                            urls.Add((col as HGUrlColumn).GetUrl(dataItem, urlnum++));
                        }
                        else if (col is HGImageColumn) {
                            (col as HGImageColumn)._fixedSize = true;
                            scol.v = col.RenderedString(dataItem, ClientID, datanum);
                        }
                        else {
                            scol.v = col.RenderedString(dataItem, ClientID, datanum);
                        }
                        

                        // Hidden columns are still evaluated, so their checkbox IDs and URLs are
                        // collected, but they add no cell. Cells therefore line up with the
                        // visible columns counted in GenerateConstructor.
                        if (col.Visible) {
                            scol.c = this.columnClasses[col];
                            columns.Add(scol);
                        }

                    }
                    row.urls = urls.ToArray();
                    row.columns = columns.ToArray();
                    rows.Add(row);
                    datanum++;
                }
                data.rows = rows.ToArray();

                this.Data = data;
            }
        }

        /// <summary>
        /// Writes only the grid's frame: a header table, an empty content table with colgroups, and
        /// a 22-pixel scroller cell. No data rows are written here; they reach the page as JSON in
        /// the constructor script.
        /// </summary>
        protected override void DoMultiRender(MultiRenderer mr) {
            // Set the HTML for the column cells with no line wraps.
            foreach (HGDataColumn col in this.Columns) {
                col.NoWrap = true;
            }
            this.CalculateColumnClasses();

            // Check if it's the designer; if so, don't try to render an actual grid.
            if (DesignMode) {
                mr.Write("<div style='padding: 5px 5px 5px 5px; border: dotted 1px green; background-color: #f0fff0;'>{0}</div>", ID);
            }
            else {
                mr.NewLineForced();
                mr.Write("<table id=\"{1}OuterTable\" class=\"{0}Outer\" style=\"border-collapse:collapse;border-spacing:0px;width:100%;\">", this.CssClass, this.ClientID);
                mr.NewLineForced();
                mr.Write("\t<tr>");
                mr.NewLineForced();
                mr.Write("\t\t<td class=\"{0}ContentCell\" id=\"{1}ContentCell\" style=\"padding:0;vertical-align:top;\" >", this.CssClass, this.ClientID);
                mr.NewLineForced();
                mr.Write("\t\t\t<div class=\"{0}Wrapper\" id=\"{1}\" style=\"padding-right:0;\">", this.CssClass, this.ClientID);

                mr.NewLineForced();
                mr.Write("\t\t\t\t<div id=\"{0}HeaderWrapper\" style=\"padding-left:1px;\">", this.ClientID);
                mr.NewLineForced();
                mr.Write("\t\t\t\t\t<table id=\"{1}HeaderTable\" class=\"{0}\" style=\"table-layout: fixed\">", this.CssClass, this.ClientID);
                RenderColgroups(mr);
                RenderHeader(mr);
                mr.NewLineForced();
                mr.Write("\t\t\t\t\t</table>");
                mr.NewLineForced();
                mr.Write("\t\t\t\t</div>");
                mr.NewLineForced();
                mr.Write("\t\t\t\t<div id=\"{1}ContentWrapper\" class=\"{0}ContentWrapper\" style=\"overflow-y:hidden;overflow-x:visible;padding-left: 1px;\">", this.CssClass, this.ClientID);
                mr.NewLineForced();
                mr.Write("\t\t\t\t\t<table id=\"{1}ContentTable\" class=\"{0}\">", this.CssClass, this.ClientID);
                RenderColgroups(mr);
                mr.NewLineForced();
                mr.Write("\t\t\t\t\t</table>");
                mr.NewLineForced();
                mr.Write("\t\t\t\t</div>");
                mr.NewLineForced();
                mr.Write("\t\t\t</div>");
                mr.NewLineForced();
                mr.Write("\t\t</td>");
                mr.NewLineForced();
                mr.Write("\t\t<td id=\"{1}ScrollerCell\" class=\"{0}ScrollerCell\" style=\"width:22px;vertical-align:bottom;text-align:right;padding:0;\">", this.CssClass, this.ClientID);
                mr.NewLineForced();
                mr.Write("\t\t\t<div id=\"{1}Scroller\" class=\"{0}Scroller\" style=\"float:right;width:22px;overflow-y:scroll;\" ><div id=\"{1}InnerScroller\" style=\"height: 10px\"></div></div>", this.CssClass, this.ClientID);
                mr.NewLineForced();
                mr.Write("\t\t</td>");
                mr.NewLineForced();
                mr.Write("\t</tr>");
                mr.NewLineForced();
                mr.Write("</table>");
                mr.NewLineForced();
                mr.Write("<div style=\"position:absolute;width:0;height:0;margin:0;padding:0;outline:none;border:none\">");
                mr.NewLineForced();
                // The focus input and the two state inputs sit in a zero-size, absolutely
                // positioned div, and "" fills the unused {0} slot. The name attributes use
                // UniqueID, the key OnLoad reads from Request.Form, while the id attributes use
                // ClientID.
                mr.Write("<input id=\"{1}Focuser\" type=\"text\" style=\"width:0;height:0;margin:0;padding:0;outline:none;border:none\" />", "", this.ClientID);
                mr.NewLineForced();
                mr.Write("<input id=\"{1}SelectedIDs\" name=\"{2}SelectedIDs\" type=\"text\" style=\"width:0;height:0;margin:0;padding:0;outline:none;border:none\" />", "", this.ClientID, this.UniqueID);
                mr.NewLineForced();
                mr.Write("<input id=\"{1}ScrollPos\" name=\"{2}ScrollPos\" type=\"text\" style=\"width:0;height:0;margin:0;padding:0;outline:none;border:none\" />", "", this.ClientID, this.UniqueID);
                mr.NewLineForced();
                mr.Write("</div>");
            }
        }
        /// <summary>
        /// Writes one col element per visible column. It is called for both the header and content
        /// tables, so each has colnum columns.
        /// </summary>
        private void RenderColgroups(MultiRenderer mr) {
            mr.NewLineForced();
            mr.Write("<colgroup>");
            foreach (HGDataColumn col in this.Columns) {
                if (col.Visible == true) {
                    mr.Write("<col />");
                }
            }
            mr.Write("</colgroup>");
        }



    }
}
