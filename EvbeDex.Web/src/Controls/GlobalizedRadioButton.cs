/*
 * A radio button whose caption is looked up from resources at render time. One stored resource ID
 * and a flag decide whether the key is page-scoped or global, so setting ResourceIDPage or
 * ResourceIDGlobal to a non-empty value replaces the other. Rendering tries the stored resource ID
 * first, then an automatic key built from the control's ID, then the plain Text, using the ID when
 * Text is empty. In the designer it writes a placeholder box instead.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Common;

namespace EvbeDex.Web.Controls
{
    [DefaultProperty("Text"), ToolboxData("<{0}:GlobalizedRadioButton runat=server ResourceIDPage=\"\"></{0}:GlobalizedRadioButton>")]
    public class GlobalizedRadioButton : System.Web.UI.WebControls.RadioButton
    {
		/// <summary>
		/// Prefix stripped from the page's base type name when page-scoped keys are built; it is
		/// static, so changing it affects every instance.
		/// </summary>
		public static string BaseNamespace = "SMWeb05.";
		
        [Category("Appearance"), DefaultValue(""), Bindable(true)]
		public string ResourceIDPage
		{
			get
			{
				if(pageLevel)
					return resourceID;
				return "";
			}
			
			set
			{
				// Null or empty values are ignored, so clearing the property keeps the earlier
				// resource ID and scope.
				if(value != null && value.Length > 0)
				{
					pageLevel = true;
					resourceID = value;
				}
			}
		}

		[Bindable(true), DefaultValue(""), Category("Appearance")]
		public string ResourceIDGlobal
		{
			get
			{
				if(!pageLevel)
					return resourceID;
				return "";
			}
			
			set
			{
				if(value != null && value.Length > 0)
				{
					pageLevel = false;
					resourceID = value;
				}
			}
		}

        [Category("Appearance"), DefaultValue("false"), Bindable(true)]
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
		/// Tells which of the two resource-ID properties the shared resourceID belongs to.
		/// </summary>
		private bool pageLevel = false;
		private string resourceID = null;
		protected internal bool auto = false;
        
        protected override void Render(HtmlTextWriter output)
        {
			if(this.Site != null && this.Site.DesignMode)
			{
				if(auto)
					output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=radio> [<i>$" + this.ID + "+</i>]</div> ");
				else
					output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=radio> [<i>" + (pageLevel ? "$" : "") + resourceID + "</i>]</div> ");
				return;
			}
			
			if(resourceID != null && resourceID.Length > 0)
			{
				if(pageLevel)
				{
					string ns = BaseNamespace;
					// The page's base type is its code-behind class; e.g. SMWeb05.Admin.Users
					// becomes Admin.Users, giving key Admin.Users_Title for ResourceIDPage Title.
					string baseName = this.Page.GetType().BaseType.ToString();
					if( baseName.StartsWith(ns) )
						baseName = baseName.Substring(ns.Length);

					Text = ResourceManager.GetGlobalResourceString(baseName + "_" + resourceID, baseName + "_");
					base.Render(output);
					return;
				}
				else
				{
					Text = ResourceManager.GetGlobalResourceString(resourceID);
					base.Render(output);
					return;
				}
			}
			
			if(auto)
			{				
				string ns = BaseNamespace;
				string baseName = this.Page.GetType().BaseType.ToString();
				if( baseName.StartsWith(ns) )
					baseName = baseName.Substring(ns.Length);
					
				// A trailing "+" marks automatic keys; e.g. ID OptYes on Admin.Users looks up
				// Admin.Users_OptYes+.
				string rID = this.ID + "+";
				Text = ResourceManager.GetGlobalResourceString(baseName + "_" + rID, baseName + "_");
				base.Render(output);
				return;
			}
			
			if(this.Text.Length > 0)
				base.Render(output);
			else
			{
				// Text is swapped to the ID for this render only and then restored, so the stored
				// Text stays empty.
				string s = this.Text;
				this.Text = this.ID;
				base.Render(output);
				this.Text = s;
			}
        }
    }
} // EvbeDex.Web.Controls
