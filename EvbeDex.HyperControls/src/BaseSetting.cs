using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EvbeDex.Common;
using System.Web.Script.Serialization;

namespace EvbeDex.HyperControls
{
	public abstract class BaseSetting : TableRow
	{
		//Label column control
		public TableCell colLabel = new TableCell();
		//Common resource ID for the label
		private string _labelResourceID;
		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Bindable(true)]
		[System.ComponentModel.DefaultValue("")]
		public string LabelResourceID
		{
			get { return _labelResourceID; }
			set
			{
				_labelResourceID = value;
				// Before OnInit the label cell is not yet built, so the text is applied in
				// CreateControls instead.
				if (_initialized)
				{
					colLabel.Text = GlobalString(LabelResourceID);
				}
			}
		}
		[System.ComponentModel.Bindable(true)]
		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.DefaultValue("")]
		public string ValidationGroup { get; set; }
		[System.ComponentModel.DefaultValue("")]
		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Bindable(true)]
		public bool ReadOnly 
		{
			// Stored in ViewState so the flag survives postbacks; unset reads as false.
			get { return (bool)(ViewState["__readOnly"] ?? false); }
			set { ViewState["__readOnly"] = value; }
		}

		protected TableCell colSetting = new TableCell();

		/// <summary>
		/// Boolean value to determine if the label column is visible
		/// </summary>
		[System.ComponentModel.DefaultValue(true)]
		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Bindable(true)]
		public bool ShowLabelColumn
		{
			get { return _showLabelColumn; }
			set { _showLabelColumn = value; }
		}
		private bool _showLabelColumn = true;
		/// <summary>
		/// Boolean value for if the label column always appears on a single line
		/// </summary>
		public bool ShortLabelColumn { get; set; }

		protected bool isFocused = false;

		/// <summary>
		/// Validates the setting
		/// </summary>
		/// <returns>Boolean Value</returns>
		public virtual bool Validate(string validationGroup, out string reason)
		{
			reason = "";
			return true;
		}
		public bool Validate()
		{
			string d;
			 return Validate("", out d);
		}

		/// <summary>
		/// Returns the ClientId for Focus purposes
		/// </summary>
		/// <returns>String Value</returns>
		public virtual string GetClientIDForFocus()
		{
			// Assumes the first control in the setting cell is the input to focus; an empty cell
			// yields "".
			if (colSetting.Controls.Count > 0)
			{
				return colSetting.Controls[0].ClientID;
			}
			return "";
		}
		/// <summary>
		/// Sets the focus setting to true
		/// </summary>
		public virtual void Focus()
		{
			isFocused = true;
		}

		/// <summary>
		/// Creates the label and setting controls and adds them to the row along with setting their attributes
		/// </summary>
		protected virtual void CreateControls()
		{
			colLabel.ID = ID + "_Label";
			colLabel.CssClass = "Indent Fixed";
			if (LabelResourceID.HasValue())
			{
				colLabel.Text = GlobalString(LabelResourceID);
			}
			Controls.Add(colLabel);
			colSetting.ID = ID + "_Setting";
			colSetting.CssClass = "Setting";
			Controls.Add(colSetting);
		}

		public bool IsInValidationGroup(string validationGroup)
		{
			// An empty group matches every setting, so Validate() with no group checks all of
			// them.
			if (string.IsNullOrEmpty(validationGroup))
				return true;
			if (string.IsNullOrEmpty(ValidationGroup))
				return false;
			// A setting may belong to several groups listed with commas, e.g. "Main, Advanced".
			foreach (var vg in (ValidationGroup ?? string.Empty).SplitAndTrim(','))
			{
				if (vg.EqualsInvariant(validationGroup))
				{
					return true;
				}
			}
			return false;

		}

		/// <summary>
		/// Registers the client startup scripts for validation and renders the row
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			//Serialize a ValidationSettings object
			ValidationSettings vs = new ValidationSettings();
			// Uses the same resource lookup as the label, so the client shows the same localized
			// name.
			vs.lt = GlobalString(LabelResourceID);

			// Read-only settings register no client validation scripts.
			if (!ReadOnly)
			{
				//Register Validation modules with object
				RegisterClientModules(vs);

				//Client startup script to switch to the correct tab
				if (RecentlyValidated)
				{
					// Registered under a fixed key, so only one copy is emitted per page however
					// many settings were validated.
					ClientScriptProxy.Current.RegisterStartupScript(this, GetType(), "SelectTab", "Sys.Application.add_init(function() {if (self.valSwitchTab) self.valSwitchTab();});", true);
					ClientScriptProxy.Current.RegisterStartupScript(this, GetType(), "ValidationSettingsPostback", "modules['isPostBack']=" + Page.IsPostBack.ToString().ToLower() + ";", true);
				}

				//Serialize the validation settings object to JSON
				JavaScriptSerializer js = new JavaScriptSerializer();
				// The startup call is only emitted when a subclass set a validation control ID and
				// added at least one module in RegisterClientModules.
				if (vs.vcID.HasValue() && vs.VMs.Count > 0)
				{
					foreach (string valMod in vs.VMs)
					{
						//Client startup script to set the localized text of the validation module
						ClientScriptProxy.Current.RegisterStartupScript(this, GetType(), valMod, "modules['" + valMod + "_txt']='" + GlobalString("~~Validation_" + valMod) + "';", true);
					}
					string result = js.Serialize(vs);
					//Client startup script to initiate the Validation Manager with the parameters
					ClientScriptProxy.Current.RegisterStartupScript(this, GetType(), ClientID + "_startup", "$vc(" + result + "," + isFocused.ToString().ToLower() + ");", true);
				}
			}
			// With the label hidden, the setting cell is indented unless the short layout is
			// chosen.
			if (!ShowLabelColumn)
			{
				colLabel.Visible = ShowLabelColumn;
				if (ShortLabelColumn)
				{
                    colSetting.CssClass = "Setting";
				}
				else
				{
                    colSetting.CssClass = "Indent Setting";
				}
			}
			if (ShortLabelColumn)
			{
			    colLabel.CssClass = "FixedShort";
			}
			// Script registration must happen before the base render writes the row.
			base.Render(writer);
		}

		/// <summary>
		/// Namespace prefix stripped from the page type name when looking up page resource strings
		/// </summary>
		public static string BaseNamespace = "SMWeb.";
		/// <summary>
		/// Returns the localized string for the provided ID
		/// </summary>
		protected string GlobalString(string id)
		{
			if (id.IsNullOrEmpty())
			{
				return "";
			}

			// "@" ids are passed to the global lookup as is, while "~" is stripped first; other
			// ids are page-scoped.
			if (id.StartsWithInvariant("@"))
				return ResourceManager.GetGlobalResourceString(id);

			if (id.StartsWithInvariant("~"))
				return ResourceManager.GetGlobalResourceString(id.Substring(1));

			return GetPageResourceString(id);
		}

		/// <summary>
		/// Gets the localized page string for the ID
		/// </summary>
		private string GetPageResourceString(string ID)
		{
			// BaseType is used because the runtime page type is the compiled subclass of the
			// code-behind class; e.g. "SMWeb.Admin.Users" with id "Title" looks up
			// "Admin.Users_Title".
			string page = Page.GetType().BaseType.ToString();
			if (page.StartsWith(BaseNamespace))
			{
				page = page.Substring(BaseNamespace.Length);
			}
			return ResourceManager.GetGlobalResourceString(string.Format("{0}_{1}", page, ID), string.Format("{0}_", page));
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Controls are built in OnInit so later LabelResourceID changes can update the label
			// directly.
			CreateControls();
			_initialized = true;
		}

		/// <summary>
		/// Registers client modules based on current setting and application page
		/// </summary>
		protected abstract void RegisterClientModules(ValidationSettings settings);
		/// <summary>
		/// Determines if the setting has already been initialized
		/// </summary>
		protected bool _initialized = false;
		/// <summary>
		/// Gets the application path of the app
		/// </summary>
		protected string VirtualAppPath
		{
			get
			{
				string virtualAppPath = string.Empty;
                if (HttpContext.Current != null && HttpContext.Current.Request != null)
                {
                    string appPath = HttpContext.Current.Request.ApplicationPath;
                    // Normalizes to a leading and trailing slash: "/" stays "/", "/app" becomes
                    // "/app/"; empty outside a request.
                    if (!appPath.StartsWith("/"))
                    {
                        appPath = "/" + appPath;
                    }
                    if (!appPath.EndsWith("/"))
                    {
                        appPath += "/";
                    }
                    virtualAppPath = appPath;
                }
				return virtualAppPath;
			}
		}
		/// <summary>
		/// Boolean value determining if the setting was recently validated and server-side errors need to be displayed
		/// </summary>
		public bool RecentlyValidated = false;
	}
}
