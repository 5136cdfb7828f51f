/*
 * This master page lays out preview screens. It decides, late in the page cycle, which of its
 * header, button, tab-strip and gap regions appear. It also builds the header area as HTML tables
 * from three label-to-value dictionaries that content pages fill. On the first load the header
 * panel starts hidden, the shared stylesheets are registered and response caching is turned off.
 * OnPreRender then reads NotAPreview, ShowGap and whether the placeholders hold controls, and
 * calls GenerateTables, whose result decides whether the Header region shows. The public fields
 * and dictionaries must therefore be set before prerender for them to take effect.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EvbeDex.Common;
using System.Collections.Generic;
using System.Text;
using EvbeDex.Web;
using EvbeDex.Web.Controls;

namespace EvbeDex.MasterPages.V5
{
    public class InnerPreview : SSWeb.HelperClasses.CustomMasterPage
    {
        protected System.Web.UI.HtmlControls.HtmlHead head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected SSWeb.UserControls.CommonScripts Scripts1;
        protected System.Web.UI.ScriptManager ScriptManager1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl HeaderPanel;
        protected EvbeDex.Web.Controls.CustomPageTitle CustomPageTitle1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ButtonRow;
        protected System.Web.UI.WebControls.ContentPlaceHolder BPH;
        protected System.Web.UI.WebControls.ContentPlaceHolder BrPH2;
        protected System.Web.UI.HtmlControls.HtmlGenericControl PreviewGap;
        protected System.Web.UI.HtmlControls.HtmlGenericControl Header;
        protected System.Web.UI.WebControls.Literal FieldData;
        protected System.Web.UI.HtmlControls.HtmlTableRow PreviewButtons;
        protected System.Web.UI.WebControls.ContentPlaceHolder BrPH;
        protected System.Web.UI.WebControls.Literal AltFieldData;
        protected System.Web.UI.WebControls.Literal FullLengthData;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ShareInfo;
        protected System.Web.UI.WebControls.ContentPlaceHolder ShPH;
        protected System.Web.UI.HtmlControls.HtmlGenericControl trTabStrip;
        protected System.Web.UI.WebControls.ContentPlaceHolder TPH;
        protected System.Web.UI.HtmlControls.HtmlGenericControl trTabStripBreak;
        protected EvbeDex.Web.Controls.SpacerImage Spacer1;
        protected System.Web.UI.WebControls.ContentPlaceHolder MPH;
        protected System.Web.UI.WebControls.ContentPlaceHolder Scripts;

        /// <summary>
        /// This is to verify if this preview is for showing
        /// site information only - like the Site Details page
        /// or is it a normal message preview?
        /// </summary>
        public bool NotAPreview = false;
        /// <summary>
        /// This is to verify if there is enough room to require a gap
        /// </summary>
        public bool ShowGap = false;

        /// <summary>
        /// Label-to-value rows for the FullLengthData literal. Both keys and values are written
        /// into the markup exactly as given, so values may carry their own HTML.
        /// </summary>
        public Dictionary<string, string> FullHeaderLabels = new Dictionary<string, string>();
        /// <summary>
        /// Rows for the main FieldData table. An empty dictionary also stops GenerateTables from
        /// building any of the three tables. The key "!scripts" is special: its value gets one row
        /// spanning both columns.
        /// </summary>
        public Dictionary<string, string> HeaderLabels = new Dictionary<string, string>();
        /// <summary>
        /// Rows for AltFieldData. These come out as bare tr elements with no table tags, so the
        /// surrounding page markup must supply the table. Each label is followed by a colon and a
        /// non-breaking space inside the same cell as the value.
        /// </summary>
        public Dictionary<string, string> AltHeaderLabels = new Dictionary<string, string>();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// The header is hidden only on the first request. OnPreRender may show it again from
        /// NotAPreview, unless the query string carries a popup value, in which case it stays as
        /// set here.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (!IsPostBack)
                HeaderPanel.Visible = false;

            base.OnLoad(e);

            // Several stylesheet names are passed as one semicolon-separated string.
            EvbeDex.Web.HttpHandlers.CommonCssHandler.RegisterCommonCssFile(this, "SS4;SV5;Telerik");

            // ---- Resolve caching danger ---- //
            Response.CacheControl = "no-cache";
        }

        /// <summary>
        /// Returns false and leaves all three literals untouched when HeaderLabels is empty, even
        /// if the other two dictionaries hold entries. Otherwise it rebuilds all three and returns
        /// true. For example, HeaderLabels {"From": "x"} gives one table with a label cell "From"
        /// and a field cell "x".
        /// </summary>
        private bool GenerateTables()
        {
            // ---- This preview is set to show no header info - probably a site summary screen instead of a message
            if (HeaderLabels.Count == 0)
                return false;

            // ---- Generate Tables ---- //
            StringBuilder tables = new StringBuilder();
            // ---- Standard ---- //
            tables.Append("<table class=\"PreviewHeaderLeft\">");
            foreach (string label in this.HeaderLabels.Keys)
            {
                // The "!scripts" label itself is never shown; only its value appears, in a single
                // cell styled as a dangerous field.
                if (label == "!scripts")
                {
                    tables.Append("<tr>");
                    tables.Append("<td class=\"ReadMailDangerousField\" colspan=\"2\">");
                    tables.Append(this.HeaderLabels[label]);
                    tables.Append("</td>");
                    tables.Append("</tr>");
                }
                else
                {
                    tables.Append("<tr>");
                    tables.Append("<td class=\"PreviewHeaderLabel\">");
                    tables.Append(label);
                    tables.Append("</td>");
                    tables.Append("<td class=\"PreviewHeaderField\">");
                    tables.Append(this.HeaderLabels[label]);
                    tables.Append("</td>");
                    tables.Append("</tr>");
                }
            }
            // The table is closed after every HeaderLabels entry has been written in the
            // dictionary's enumeration order.
            tables.Append("</table>");
            this.FieldData.Text = tables.ToString();

            // ---- Long string ---- //
            tables = new StringBuilder();
            tables.Append("<table class=\"PreviewHeaderLeft\">");
            // Same two-cell layout as the main table, but with no "!scripts" special case.
            foreach (string label in FullHeaderLabels.Keys)
            {
                tables.Append("<tr>");
                tables.Append("<td class=\"PreviewHeaderLabel\">");
                tables.Append(label);
                tables.Append("</td>");
                tables.Append("<td class=\"PreviewHeaderField\">");
                tables.Append(this.FullHeaderLabels[label]);
                tables.Append("</td>");
                tables.Append("</tr>");
            }
            tables.Append("</table>");
            this.FullLengthData.Text = tables.ToString();

            // ---- Alt ---- //
            tables = new StringBuilder();

            // Each entry becomes one row with one cell; this loop writes no table opening or
            // closing tag.
            foreach (string label in this.AltHeaderLabels.Keys)
            {
                tables.Append("<tr>");
                tables.Append("<td class=\"PreviewHeaderFieldAlt\">");
                tables.Append("<span class=\"PreviewHeaderLabelAlt\">" + label + ": &nbsp;</span>");
                tables.Append(this.AltHeaderLabels[label]);
                tables.Append("</td>");
                tables.Append("</tr>");
            }
            this.AltFieldData.Text = tables.ToString();

            return true;
        }


        /// <summary>
        /// Visibility here is settled after content pages have added their controls and filled the
        /// header dictionaries in earlier events. The button row is only ever hidden here, never
        /// shown again.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // ---- Do not show the button row if no buttons exist ---- //
            if (!this.BrPH.HasControls())
                this.PreviewButtons.Visible = false;

            // ---- Show the tab strip rows only when tabs exist ---- //
            this.trTabStrip.Visible = this.TPH.HasControls();
            // Both tab rows follow the same test, so they are always shown or hidden together.
            this.trTabStripBreak.Visible = this.TPH.HasControls();

            // --- Force header hide if in a popup ---- //
            if (HttpContext.Current.Request.QueryString["popup"] == null)
                HeaderPanel.Visible = NotAPreview;

            // Outside popups, HeaderPanel and ButtonRow both follow NotAPreview. Inside a popup,
            // only ButtonRow does.
            ButtonRow.Visible = NotAPreview;
            // The gap appears for non-preview pages or when a page sets ShowGap, e.g. NotAPreview
            // false with ShowGap true still shows it.
            PreviewGap.Visible = NotAPreview || ShowGap;
            // GenerateTables runs here, not in OnLoad, so that dictionary entries added by content
            // pages during their load are included.
            Header.Visible = GenerateTables();

            // ---- Hide or show the top row for sharing settings ----- //
            this.ShareInfo.Visible = false;

            // ShareInfo is hidden unconditionally just above, before the base prerender runs.
            base.OnPreRender(e);
        }
    }
}
