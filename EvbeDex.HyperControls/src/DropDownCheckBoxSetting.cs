using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace EvbeDex.HyperControls
{
	#region DropDownCheckBoxSetting

	// This class represents a drop-down list field that can be displayed on a form.
	public class DropDownCheckBoxSetting : DropDownSetting
	{
		public DropDownCheckBoxSetting()
		{
			// Created in the constructor so Checked can be read or set before CreateControls runs.
			CheckBox = new CheckBox();
		}
		public CheckBox CheckBox { get; set; }

		[Category("Behavior"), Bindable(true), DefaultValue("")]
		public string CheckBoxResourceID { get; set; }

		[Category("Appearance"), Bindable(true), DefaultValue("")]
		public bool Checked {
			get { return CheckBox.Checked; }
			set { CheckBox.Checked = value; }
		}

		protected override void CreateControls()
		{
			base.CreateControls();
			// The text is resolved when controls are created, so CheckBoxResourceID must be set
			// before then.
			CheckBox.Text = GlobalString(CheckBoxResourceID);
			colSetting.Controls.Add(CheckBox);
		}

		protected override void RegisterClientModules(ValidationSettings settings)
		{
			// Registers nothing for the checkbox itself; only the drop-down's client checks apply.
			base.RegisterClientModules(settings);
		}

		// Verifies that the data entered meets any criteria specified in the RequiresValue property
		public override bool Validate(string validationGroup, out string reason)
		{
			reason = string.Empty;

			// If this group is not validating or this control is not visible, 
			// or it is set to readonly, then don't validate it and assume it's OK
			if (!this.Visible || ReadOnly || !IsInValidationGroup(validationGroup))
				return true;

			// The checkbox adds no rule of its own. Only the drop-down's RequiresValue check can
			// fail here.
			if (!base.Validate(validationGroup, out reason))
				return false;

			return true;
		}

	}
	#endregion
}
