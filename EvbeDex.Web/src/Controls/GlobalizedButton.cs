namespace EvbeDex.Web.Controls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using EvbeDex.Common;
    using System.Web.UI.Design;	
	
    /// <summary>
    /// Renders like a normal button with defaults, but allows for globalization from resources which can be set in the page or global level
    /// </summary>
	[
    DefaultProperty("ID"),
    ToolboxData("<{0}:GlobalizedButton runat=server ResourceIDPage=\"\" />"),
    ]
    public class GlobalizedButton : System.Web.UI.WebControls.Button
    {
        /// <summary>
        /// Contains the namespace for the web directory
        /// </summary>
        public static string BaseNamespace = "SMWeb05.";

        /// <summary>
        /// The pageLevel flag decides whether resourceID is read as a page resource or a global
        /// one.
        /// </summary>
        bool pageLevel = false;
        string resourceID;
        protected internal bool auto = false;
        /// <summary>
        /// Use page resource, page/resourceid
        /// </summary>
        [DefaultValue(""), Bindable(true), Category("Appearance")]
        public string ResourceIDPage
        {
            get
            {
                if (pageLevel)
                    return resourceID;
                else
                    return "";
            }
            set 
            {
                // Null and empty values are ignored, so a blank attribute cannot clear a resource
                // ID. The last non-empty setter of the two properties wins.
                if (value != null && value.Length > 0)
                {
                    pageLevel = true;
                    resourceID = value;
                }
            }
        }

        /// <summary>
        /// Use global resource, global/resourceid
        /// </summary>
        [DefaultValue(""), Bindable(true), Category("Appearance")]
        public string ResourceIDGlobal
        {
            get
            {
                if (!pageLevel)
                    return resourceID;
                else
                    return "";
            }
            set
            {
                if (value != null && value.Length > 0)
                {
                    pageLevel = false;
                    resourceID = value;
                }
            }
        }

        /// <summary>
        /// Automatically use the resoure for the pageName, id of this control
        /// </summary>
        [DefaultValue("false"), Bindable(true), Category("Appearance")]
        public bool Auto
        {
            get { return auto; }
            set { auto = value; }
        }

        /// <summary>
        /// Overrides the render as needed
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            if (Site != null && Site.DesignMode)
            {
                if (auto)
                    output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=button> [<i>$" + ID + "+</i>]</div> ");
                else
                    output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=button> [<i>" + (pageLevel ? "$" : "") + resourceID + "</i>]</div> ");
            }
            else if (resourceID != null && resourceID.Length > 0)
            {
                if (pageLevel)  // page level
                {
                    string ns = BaseNamespace;
                    // BaseType is used because at runtime the page is a generated subclass of the
                    // code-behind class.
                    string page = Page.GetType().BaseType.ToString();
                    // The prefix is removed so the key starts at the page name. For example,
                    // "SMWeb05.Admin.Users" becomes "Admin.Users", and the resource key becomes
                    // "Admin.Users_" followed by the ID.
                    if (page.StartsWith(ns))
                        page = page.Substring(ns.Length);
                    Text = ResourceManager.GetGlobalResourceString(page + "_" + resourceID, page + "_");
                    base.Render(output);
                }
                else // global only
                {
                    Text = ResourceManager.GetGlobalResourceString(resourceID);
                    base.Render(output);
                }
            }
            else if (auto)
            {
                string ns = BaseNamespace;
                string page = Page.GetType().BaseType.ToString();
                if (page.StartsWith(ns))
                    page = page.Substring(ns.Length);
                // Auto keys are the control ID with "+" appended, which matches the "$ID+" shown
                // in design mode.
                string id = this.ID + "+";
                Text = ResourceManager.GetGlobalResourceString(page + "_" + id, page + "_");
                base.Render(output);
            }
            else
            {
                // fail over for no resources, just display the raw text or
                // if no text is present, use mnemonics propagated from asp.net (handled by default)
                if (Text.Length > 0)
                    base.Render(output);
                else
                {
                    // The ID is shown as the caption only while rendering. The empty text is
                    // restored afterwards so the ID is not kept as the button's text.
                    string text = Text;
                    Text = this.ID;
                    base.Render(output);
                    Text = text;
                }
            }
        }
    }
}
