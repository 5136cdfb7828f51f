/*
 * Check boxes whose label text is looked up from resource strings when they render. Page-level and
 * global resource IDs share one stored ID, and a flag records which kind was set last. An Auto
 * mode builds the key from the control's ID when no resource ID is given. AutoCheckbox forces that
 * mode.
 */
namespace EvbeDex.Web.Controls
{
	#region Imports
	
	using System;
	using System.ComponentModel;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	#endregion

	[
		DefaultProperty("Text"),
		ToolboxData("<{0}:GlobalizedCheckbox runat=server ResourceIDPage=\"\"></{0}:GlobalizedCheckbox>")
	]
	public class GlobalizedCheckbox : CheckBox
	{
        /// <summary>
        /// Prefix stripped from the page's base type name before it is used in a page-level
        /// resource key.
        /// </summary>
        public static string BaseNamespace = "SMWeb05.";

        private bool pageLevel = false;
        /// <summary>
        /// Holds whichever of ResourceIDPage or ResourceIDGlobal was last set; pageLevel says which
        /// one it is.
        /// </summary>
        private string resourceID = null;

        protected internal bool auto = false;

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
        public string ResourceIDPage
        {
            get
            {
                if (pageLevel)
                    return resourceID;
                else
                    return "";
            }
            // Null or empty values are ignored, so they cannot clear an ID already set through
            // either property.
            set
            {
                if (value != null && value.Length > 0)
                {
                    pageLevel = true;
                    resourceID = value;
                }
            }
        }
        [
        Category("Appearance"),
        DefaultValue(""),
        Bindable(true)
        ]
        public string ResourceIDGlobal
        {
            // Returns "" while a page-level ID is active, so the two properties never report the
            // same value at once.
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
        [
        Category("Appearance"),
        DefaultValue("false"),
        Bindable(true)
        ]
        public bool Auto
        {
            get
            {
                return auto;
            }
            set
            {
                auto = value;
            }
        }
		/// <summary>
		/// In the designer a placeholder is drawn instead of looking up resources: "$" marks a
		/// page-level ID, and "$ID+" marks auto mode.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			if (this.Site != null && this.Site.DesignMode == true)
			{
                if (auto)
                    output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=checkbox> [<i>$" + ID + "+</i>]</div> ");
                else
                    output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=checkbox> [<i>" + (pageLevel ? "$" : "") + resourceID + "</i>]</div> ");

				return;
			}

			// do our own magic
            if (resourceID != null && resourceID.Length > 0)
            {
                if (pageLevel)
                {
                    string ns = BaseNamespace;
                    // The base type of the page's runtime type names the page; e.g.
                    // "SMWeb05.Admin.Users" with the default prefix becomes "Admin.Users", giving
                    // the key "Admin.Users_Title" for resource ID "Title".
                    string page = Page.GetType().BaseType.ToString();
                    if (page.StartsWith(ns))
                        page = page.Substring(ns.Length);

                    Text = EvbeDex.Common.ResourceManager.GetGlobalResourceString(page + "_" + resourceID, page + "_");
                    base.Render(output);
                }
                else
                {
                    Text = EvbeDex.Common.ResourceManager.GetGlobalResourceString(resourceID);
                    base.Render(output);
                }
            }
            else
            {
                // Auto mode only applies when no resource ID was set; an explicit ID takes
                // precedence.
                if (auto)
                {   
                    string ns = BaseNamespace;
                    string page = Page.GetType().BaseType.ToString();
                    if (page.StartsWith(ns))
                        page = page.Substring(ns.Length);

                    // The key is the control ID plus "+", so a box with ID "Remember" on page
                    // "Login" looks up "Login_Remember+".
                    string label = ID + "+";

                    Text = EvbeDex.Common.ResourceManager.GetGlobalResourceString(page + "_" + label, page + "_");
                    base.Render(output);
                }
                else if (Text.Length > 0)
                {
                    base.Render(output);
                }
                else
                {
                    // With no text at all, the ID is shown for this render only and the empty Text
                    // is put back afterwards.
                    string origText = Text;
                    Text = ID;
                    base.Render(output);
                    Text = origText;

                }
            }

		}
	}


    [
    DefaultProperty("ID"),
    ToolboxData("<{0}:AutoCheckbox runat=server />")
    ]
    public class AutoCheckbox : GlobalizedCheckbox
    {
        public AutoCheckbox()
            : base()
        {
            // Setting auto again in Render overrides any Auto="false" applied after construction,
            // so this class always renders in auto mode.
            auto = true;
        }
        protected override void Render(HtmlTextWriter output)
        {
            auto = true;
            base.Render(output);
        }
    }
}
