/*
 * Grid column that shows several data fields of one item stacked as numbered div lines, under a
 * combined header built from sub-header items that can each carry their own sort expressions. The
 * constructor joins the sub-header texts into HeaderText and keeps the items. RenderedString reads
 * each field through DataBinder, optionally encodes it and inserts word breaks, then wraps it in a
 * line div.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using EvbeDex.Common;

namespace EvbeDex.HyperControls
{

    /// <summary>
    /// Summary description for HGMultiLineData.
    /// </summary>
    public class HGMultiLineData : HGMultipleDataColumn
    {
        public HGMultiHeaderItem[] HeaderItems;
        public bool HideOverflow = false;

        public bool ShowMultipleHeaderItems = true;

        private HGMultiLineData() { } //require header

        public HGMultiLineData(string DataField, HGMultiHeaderItem[] headers) : this()
        {
            this.SortingEnabled = true;
            this.DataFields = DataField;

            StringBuilder headersb = new StringBuilder();
            foreach (HGMultiHeaderItem hh in headers)
                headersb.Append(hh.HeaderText + " / ");
            // The texts are joined with " / " and the trailing separator is trimmed, so "Name" and
            // "Email" give "Name / Email"; a header text that itself begins or ends with a slash
            // or space at the outer edge is trimmed too.
            this.HeaderText = headersb.ToString().Trim(' ', '/');

            this.HeaderItems = headers;
        }

        public override string RenderedString(object dataItem, string gridname, int rowNum)
        {
            // if they explicitly set RenderedString, then we didn't use DataFields, so we don't need to build
            // the html -- just return their desired string

            // default = including return NOT just dataitemvalue
            if (!string.IsNullOrEmpty(DataFields))
            {
                StringBuilder retsb = new StringBuilder();
                int i = 0;
                foreach (string dataField in _dataFieldArray)
                {
                    // Concatenating with an empty string turns a null property value into an empty
                    // string.
                    string s = (System.Web.UI.DataBinder.GetPropertyValue(dataItem, dataField) + "");

                    if (HtmlEncode) s = HttpUtility.HtmlEncode(s);
                    if (InsertWBRs) s = TextHelper.InsertWBRsIntoHtml(s, 4); // allow one line up to 16 characters (4 * 4) ... and do this BEFORE we place HTML inside

                    // Line classes are numbered from 1, so the first field gets class "line1", or
                    // "line1 shrink" when HideOverflow is set, and the second gets "line2".
                    retsb.AppendFormat("<div class=\"line{1}{2}\">{0}</div>", s, i + 1, HideOverflow ? " shrink" : "");
                    i++;
                }

                return retsb.ToString();
            }
            else
                return base.RenderedString(dataItem, gridname, rowNum);
        }

        #region embedded members

        /// <summary>
        /// Sub-header for one stacked line. The one-argument constructor marks it unsortable, and
        /// the three-argument one uses the ascending expression as SortDefault.
        /// </summary>
        public class HGMultiHeaderItem
        {
            public string HeaderText;
            public string SortAsc;
            public string SortDesc;
            public string SortDefault;
            public bool Sortable = true;

            public HGMultiHeaderItem(string headerText)
            {
                this.HeaderText = headerText;
                this.Sortable = false;
            }

            public HGMultiHeaderItem(string headerText, string sortAsc, string sortDesc)
            {
                this.HeaderText = headerText;
                this.SortAsc = sortAsc;
                this.SortDesc = sortDesc;
                this.SortDefault = sortAsc;
            }

            public HGMultiHeaderItem(string headerText, string sortAsc, string sortDesc, string sortDefault)
            {
                this.HeaderText = headerText;
                this.SortAsc = sortAsc;
                this.SortDesc = sortDesc;
                this.SortDefault = sortDefault;
            }
        }

        #endregion
    }
}
