/*
 * A label that renders its message inside a table, a cell and a div that all carry the
 * WarningMessage class. The message comes from a global resource, else from a page-scoped resource
 * whose key starts with the page's base type name minus two known namespace prefixes, else from
 * the plain Text. All settings are kept in view state, and HasTopMargin is a string parsed as a
 * boolean.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
    [
        DefaultProperty("ResourceIDGlobal"),
        ToolboxData("<{0}:WarningMessage runat=\"server\" />")
    ]
    // Note: This class had to be changed so that warning messages would be Ajax Friendly
    public class WarningMessage : Label
    {
        /// <summary>
        /// Label's own span is never written, so the control's ID, CssClass and style attributes do
        /// not appear in the output.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            bool hasMargin = false;
            // Null or any value bool.TryParse rejects leaves hasMargin false, so only a string
            // such as "true" adds the WarningTopMargin class.
            bool.TryParse(HasTopMargin, out hasMargin);
            // Write the top table structure
            writer.WriteLine("<table class=\"WarningMessage" + (hasMargin ? " WarningTopMargin" : "") + "\">"); // Starts the Table
            writer.WriteLine("<tr><td class=\"WarningMessage\">");  // Starts the row and the cell for the first row
            writer.WriteLine("<div class=\"WarningMessage\">");
            // An ID of only whitespace counts as unset and falls through to the next source.
            if (ResourceIDGlobal != null && ResourceIDGlobal.Trim() != "")
            {
                writer.WriteLine(EvbeDex.Common.ResourceManager.GetGlobalResourceString(ResourceIDGlobal));
            }
            else if (ResourceIDPage != null && ResourceIDPage.Trim() != "")
            {
                // Both prefixes are stripped one after the other; e.g. a base type
                // SMWeb05.Admin.Settings with ResourceIDPage X gives key Admin.Settings_X.
                string baseNameSpace = "SmarterTrack.MRS.";
                string oldBaseNameSpace = "SMWeb05.";
                string baseName = this.Page.GetType().BaseType.ToString();
                if (baseName.StartsWith(baseNameSpace))
                    baseName = baseName.Substring(baseNameSpace.Length);
                if (baseName.StartsWith(oldBaseNameSpace))
                    baseName = baseName.Substring(oldBaseNameSpace.Length);
                writer.Write(EvbeDex.Common.ResourceManager.GetGlobalResourceString(baseName + "_" + ResourceIDPage, baseName + "_"));
            }
            else
            {
                writer.Write(Text);
            }

            // Closes the div, cell, row and table opened above.
            writer.WriteLine("</div></td></tr></table>");
        }

        [Category("Appearance"), DefaultValue(""), Bindable(true)]
        public string ResourceIDGlobal
        {
            get { return (string)ViewState["ResourceIDGlobal"]; }
            set { ViewState["ResourceIDGlobal"] = value; }
        }

        [Category("Appearance"), DefaultValue(""), Bindable(true)]
        public string ResourceIDPage
        {
            get { return (string)ViewState["ResourceIDPage"]; }
            set { ViewState["ResourceIDPage"] = value; }
        }

        [Category("Appearance"), DefaultValue(""), Bindable(true)]
        public string HasTopMargin
        {
            get { return (string)ViewState["HasTopMargin"]; }
            set { ViewState["HasTopMargin"] = value; }
        }
    }
} // EvbeDex.Web.Controls
