/*
 * A form label that writes its caption inside a VLabel div and adds a red asterisk after it when
 * IsRequired is set. The caption comes from a global resource ID, else from a page-scoped resource
 * keyed by the page's base type name with two known namespace prefixes removed, else from Text.
 * IDs of only whitespace count as unset. All settings live in view state, so they persist across
 * postbacks.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Common;

namespace EvbeDex.Web.ValidatedControls
{
    [
        DefaultProperty("Text"),
        ToolboxData("<{0}:VLabel runat=\"server\" />")
    ]
    public class VLabel : Label
    {
        /// <summary>
        /// Label's span is replaced by the div alone, so the control's ID and style attributes do
        /// not reach the output.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Renders a label for the validated controls
            string label = "";
            if (ResourceIDGlobal != null && ResourceIDGlobal.Trim() != "")
            {
                label = EvbeDex.Common.ResourceManager.GetGlobalResourceString(ResourceIDGlobal);
            }
            else if (ResourceIDPage != null && ResourceIDPage.Trim() != "")
            {
                string baseNameSpace = "SmarterTrack.MRS.";
                string oldBaseNameSpace = "SMWeb05.";
                // The prefixes are removed one after the other, so a name carrying both in that
                // order loses both; e.g. SMWeb05.Account.Login with ResourceIDPage Name gives key
                // Account.Login_Name.
                string baseName = this.Page.GetType().BaseType.ToString();
                if (baseName.StartsWith(baseNameSpace))
                    baseName = baseName.Substring(baseNameSpace.Length);
                if (baseName.StartsWith(oldBaseNameSpace))
                    baseName = baseName.Substring(oldBaseNameSpace.Length);
                label = EvbeDex.Common.ResourceManager.GetGlobalResourceString(baseName + "_" + ResourceIDPage, baseName + "_");
            }
            else
            {
                label = Text;
            }

            writer.Write("<div class=\"VLabel\">");
            writer.Write(label);

            // The asterisk sits inside the same div, right after the caption.
            if (IsRequired)
            {
                writer.Write(" <span style=\"color: red\">*</span>");
            }
            writer.Write("</div>");
        }

        /// <summary>
        /// An accessor for the IsRequired Property
        /// </summary>
        [
        DefaultValue(false),
        Bindable(true),
        Category("Appearance"),
        ]
        public bool IsRequired
        {
            get 
            {
                // A value never set reads as false, matching the declared default.
                return ViewState["IsRequired"] != null && (bool)ViewState["IsRequired"];
            }
            set { ViewState["IsRequired"] = value; }
        }

        /// <summary>
        /// An accessor for the ResourceIDGlobal Property
        /// </summary>
        [
        Bindable(true),
        DefaultValue(""),
        Category("Appearance"),
        ]
        public string ResourceIDGlobal
        {
            get { return (string)ViewState["ResourceIDGlobal"]; }
            set { ViewState["ResourceIDGlobal"] = value; }
        }

        /// <summary>
        /// An accessor for the ResourceIDPage Property
        /// </summary>
        [
        Category("Appearance"),
        Bindable(true),
        DefaultValue(""),
        ]
        public string ResourceIDPage
        {
            get { return (string)ViewState["ResourceIDPage"]; }
            set { ViewState["ResourceIDPage"] = value; }
        }
    }
} // EvbeDex.Web.ValidatedControls
