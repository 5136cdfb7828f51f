using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Common;
using System.ComponentModel;
using System.Web.UI.Design;


namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// GlobalizedLabelDesigner.cs
	/// </summary>
	public class GlobalizedLabelDesigner : ControlDesigner
	{
		#region GetDesignTimeHtml

		/// <summary>
		/// Returns the placeholder shown for the label at design time
		/// </summary>
		public override string GetDesignTimeHtml()
		{
			GlobalizedLabel wc = (GlobalizedLabel)Component;
			// At design time this only shows which key the label would use: "$" marks page-level
			// or automatic keys, and "+" marks automatic ones.
			if (wc.auto == true)
				return @" <div style=""border: 1px solid black; background-color:cyan; color: black"">[<i>$" + wc.ID + @"+</i>]</div> ";
			else
				return @" <div style=""border: 1px solid black; background-color:cyan; color: black"">[<i>" + (wc.pageLevel ? "$" : "") + wc.resourceID + @"</i>]</div> ";
		}

		
		#endregion
	}

	/// <summary>
	/// GlobalizedLabel.cs
	/// </summary>
	[DefaultProperty("Text"), 
	 ToolboxData("<{0}:GlobalizedLabel runat=server ResourceIDPage=\"\" />"),
	 Designer( typeof( GlobalizedLabelDesigner ) )
	]
	public class GlobalizedLabel : Label
	{
		#region BaseNamespace
		/// <summary>
		/// Namespace for the object model
		/// </summary>
		public static string BaseNamespace = "SMWeb05.";

		#endregion

		#region Declarations
		/// <summary>
		/// Defines if the resourceID is page level (true) or global level (false)
		/// </summary>
		protected internal bool pageLevel;
		/// <summary>
		/// The resourceID of the desired resource string
		/// </summary>
		protected internal string resourceID;

		/// <summary>
		/// Determines whether or not it automatically determines the resourceID based on the class name
		/// </summary>
		protected internal bool auto;

		#endregion

		#region Construction
		/// <summary>
		/// New Instance, .ctor
		/// </summary>
		public GlobalizedLabel() : base()
		{
			// View state is off, so the resource properties must be set in markup or on every
			// request.
			EnableViewState = false;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Page level resource ID
		/// </summary>
		[Bindable(true),
		 Category("Appearance"),
		DefaultValue("")]
		public string ResourceIDPage
		{
			get
			{
				if (pageLevel == true)
					return resourceID;
				
				return "";
			}
			set
			{
				// Empty or null assignments are ignored, so they do not clear an ID already set by
				// the other property.
				if (value != null && value.Length > 0)
				{
					pageLevel = true;
					resourceID = value;
				}
			}
		}

		/// <summary>
		/// Global resource ID
		/// </summary>
		[Bindable(true),
		 Category("Appearance"),
		DefaultValue("")]
		public string ResourceIDGlobal
		{
			get
			{
				if (pageLevel == false)
					return resourceID;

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
		/// Determines whether or not to attempt to automatically detect a string from the class name
		/// </summary>
		[Bindable(true),
		 Category("Appearance"),
		 DefaultValue("false")]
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
		#endregion

		#region Render

		/// <summary>
		/// Standard Render override
		/// </summary>
		/// <param name="output"></param>
		protected override void Render(HtmlTextWriter output)
		{
			if (resourceID != null && resourceID.Length > 0)
			{
				if (pageLevel == true)
				{
					// if it's an auto-generated class looks like:
					// SmarterAdmin.overall_login.PageBase

					// if it's a manual class looks like:
					// SmarterAdmin.OverallLoginHtml

					// if it's an auto-generated control looks like:
					// SMWeb05.SharedControls_ctl_property.ControlBase
					string mynamespace = BaseNamespace;
					// Uses the page's base type name with BaseNamespace removed as the resource
					// prefix, for example "SMWeb05.Foo" gives "Foo_key".
					string myclass = Page.GetType().BaseType.ToString();
					if (myclass.StartsWith(mynamespace))
						myclass = myclass.Substring(mynamespace.Length);
					// A base type of TemplateControl happens in the designer, so a placeholder box
					// is shown instead of a resource lookup.
					if (myclass == "System.Web.UI.TemplateControl")
					{
						output.Write(String.Format("<div style=\"border: 1px solid black; background-color:cyan; color: black\">[<i>${0}</i>]</div>", resourceID));
					}
					else
					{
						output.Write(ResourceManager.GetGlobalResourceString(myclass + "_" + resourceID, myclass + "_"));
					}
				}
				else
				{
					string myclass = Page.GetType().BaseType.ToString();
					if (myclass == "System.Web.UI.TemplateControl")
					{
						output.Write(String.Format("<div style=\"border: 1px solid black; background-color:cyan; color: black\">[<i>{0}</i>]</div>", resourceID));
					}
					else
					{
						output.Write(ResourceManager.GetGlobalResourceString(resourceID));
					}
				}
			}
			else if (auto == true)
			{
				// if it's an auto-generated class looks like:
				// SmarterAdmin.overall_login.PageBase

				// if it's a manual class looks like:
				// SmarterAdmin.OverallLoginHtml

				// if it's an auto-generated control looks like:
				// SMWeb05.SharedControls_ctl_property.ControlBase
				// WebMail6.BasicMessage-text-html.ControlBase

				string mynamespace = BaseNamespace;
				string myclass = Page.GetType().BaseType.ToString();
				if (myclass.StartsWith(mynamespace))
					myclass = myclass.Substring(mynamespace.Length);
				if (myclass == "System.Web.UI.TemplateControl")
				{
					output.Write(ID);
				}
				else
				{
					// Automatic keys are the control ID plus "+", looked up under the page prefix,
					// for example "Foo_lblName+".
					string resource =  ID + "+";
					output.Write(ResourceManager.GetGlobalResourceString(myclass+ "_" + resource, myclass + "_"));
				}

			}
			else
			{
				// Text from Label is used only when there is no resource ID and Auto is off; empty
				// text falls back to the ID.
				if (Text.Length > 0)
					output.Write(Text);
				else
					output.Write(ID);
			}
		}

		#endregion
	}
}
