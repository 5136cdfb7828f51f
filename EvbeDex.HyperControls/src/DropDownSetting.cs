using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace EvbeDex.HyperControls
{

	#region DropDownSetting

	// This class represents a drop-down list field that can be displayed on a form.
	[ToolboxData("<{0}:TextSetting runat=\"server\" />")]
	public class DropDownSetting : BaseSetting
	{
		/// <summary>
		/// Both controls are created once per instance. CreateControls adds both to the page, and
		/// Render decides which one is shown.
		/// </summary>
		public DropDownList DropDownList = new DropDownList();
		public Label LabelForReadOnlyMode = new Label();

		/// <summary>
		/// Subscriptions go straight to the inner list, so handlers run only when a postback
		/// carries the change, for example with AutoPostBack on.
		/// </summary>
		public event System.EventHandler SelectedIndexChanged {
			add {
				DropDownList.SelectedIndexChanged += value;
			}
			remove {
				DropDownList.SelectedIndexChanged -= value;
			}
		}

		[Category("Behavior"), Bindable(true), DefaultValue(false)]
		public bool RequiresValue { get; set; }

		[Category("Behavior"), Bindable(true), DefaultValue(false)]
		public bool AutoPostBack {
			get { return DropDownList.AutoPostBack; }
			set { DropDownList.AutoPostBack = value; }
		}

		[Category("Appearance"), Bindable(true), DefaultValue("")]
		public ListItemCollection Items {
			get { return DropDownList.Items; }
		}

		[Category("Appearance"), Bindable(true), DefaultValue("")]
		public string SelectedValue {
			// The read-only label is filled only here, so values set any other way don't reach it.
			// If no item matches, the label shows the raw value instead of item text.
			set {
				DropDownList.SelectedValue = value;
				if (DropDownList.SelectedItem != null)
					LabelForReadOnlyMode.Text = DropDownList.SelectedItem.Text;
				else
					LabelForReadOnlyMode.Text = value;
			}
			get { return DropDownList.SelectedValue; }
		}

		[Category("Appearance"), Bindable(true), DefaultValue("")]
		public ListItem SelectedItem {
			get { return DropDownList.SelectedItem; }
		}

		[Category("Appearance"), Bindable(true), DefaultValue("")]
		public int SelectedIndex {
			set { DropDownList.SelectedIndex = value; }
			get { return DropDownList.SelectedIndex; }
		}

		[Category("Appearance"), Bindable(true), DefaultValue("")]
		public int? SelectedValueInt {
			// Returns null when nothing is selected or the value is not an integer. For example,
			// "12" gives 12, while "" or "abc" give null.
			get {
				int val;
				if (int.TryParse(SelectedValue, out val))
					return val;
				else
					return null;
			}
		}

		protected override void CreateControls()
		{
			base.CreateControls();
			// Child IDs come from this control's ID, so several settings on one page get distinct
			// IDs.
			DropDownList.ID = this.ID + "_SettingDropDown";
			colSetting.Controls.Add(DropDownList);
			LabelForReadOnlyMode.ID = this.ID + "_ReadOnlyLabel";
			colSetting.Controls.Add(LabelForReadOnlyMode);
		}

		// Give focus to the drop-down list within this control, not to the entire control.
		public override void Focus()
		{
			base.Focus();
			DropDownList.Focus();
		}

		// Verifies that the data entered meets any criteria specified in the RequiresValue property
		public override bool Validate(string validationGroup, out string reason)
		{
			reason = string.Empty;

			// If this group is not validating or this control is not visible, 
			// or it is set to readonly, then don't validate it and assume it's OK
			if (!this.Visible || ReadOnly || !IsInValidationGroup(validationGroup))
				return true;

			// An empty value counts as missing, so a placeholder item whose value is "" fails when
			// RequiresValue is set.
			if (RequiresValue && DropDownList.SelectedValue.IsNullOrEmpty())
				return false;

			return true;
		}

		// Display the control in the HtmlTextWriter.  Hide one of the two controls possible
		// for this UI element based on settings properties.
		protected override void Render(HtmlTextWriter output)
		{
			// Visibility is decided at render time, so a ReadOnly change made late in the page
			// cycle still takes effect.
			DropDownList.Visible = !ReadOnly;
			LabelForReadOnlyMode.Visible = ReadOnly;
			base.Render(output);
		}

		protected override void RegisterClientModules(ValidationSettings settings)
		{
			// Client-side checks are attached to the inner list's client ID, not to this wrapper.
			settings.vcID = DropDownList.ClientID;
			if (RequiresValue)
				settings.VMs.Add("vmNotBlank");
		}
	}
	#endregion
}
