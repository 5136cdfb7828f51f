using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// A setting with a textbox that accepts a number / float and validates the range from the UserInterface
    /// </summary>
    [ToolboxData("<{0}:NumberSetting runat=\"server\" />")]
    public class NumberSetting : TextSetting
    {
        /// <summary>
        /// The number modes
        /// </summary>
        public enum NumberModes
        {
            /// <summary>
            /// Integer
            /// </summary>
            Integer,
            /// <summary>
            /// Double
            /// </summary>
            Double
        }
        /// <summary>
        /// Gets or sets the minimum value of the range
        /// </summary>
        [Bindable(true), DefaultValue(int.MinValue), Category("Appearance")]
        public int RequiredMinValue { get; set; }
        /// <summary>
        /// Gets or sets the maximum value of the range
        /// </summary>
        [Bindable(true), DefaultValue(int.MaxValue), Category("Appearance")]
        public int RequiredMaxValue { get; set; }

        /// <summary>
        /// Gets or sets whether the number is an integer or a float / double
        /// </summary>
        [Bindable(true), DefaultValue(NumberModes.Integer), Category("Behavior")]
        public NumberModes NumberMode { get; set; }

        /// <summary>
        /// Creates a new instance of the NumberSetting class
        /// </summary>
        public NumberSetting()
        {
            // Number settings are required by default, so the base adds vmNotBlank and this class
            // later removes it.
            RequiresValue = true;
            // int.MinValue and int.MaxValue act as "no bound". They produce no client range
            // modules but still take part in the server comparisons.
            RequiredMinValue = int.MinValue;
            RequiredMaxValue = int.MaxValue;
            NumberMode = NumberModes.Integer;
            Columns = 3;
        }
        /// <summary>
        /// Gets or sets the integer value
        /// </summary>
        public int? IntegerValue
        {
            get
            {
                int intValue;
                // Anything that does not parse as an integer, including blank text, gives null
                // rather than an error.
                if (int.TryParse(Text, out intValue))
                    return intValue;
                return null;
            }
            // Assigning null stores an empty string.
            set { Text = value.ToString(); }
        }
        /// <summary>
        /// Gets or sets the double/float value
        /// </summary>
        public double? DoubleValue
        {
            get
            {
                double doubleValue;
                // Parsing uses the current culture, so the accepted decimal separator depends on
                // the request culture.
                if (double.TryParse(Text, out doubleValue))
                    return doubleValue;
                return null;
            }
            set { Text = value.ToString(); }
        }
        /// <summary>
        /// Registers the client validation modules
        /// </summary>
        /// <param name="settings"></param>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
            base.RegisterClientModules(settings);
            // vmNotBlank is removed because vmNumber or vmFloat is expected to cover a blank value
            // on the client.
            if (settings.VMs.Contains("vmNotBlank"))
                settings.VMs.Remove("vmNotBlank");
            if (NumberMode == NumberModes.Integer)
                settings.VMs.Add("vmNumber");
            else if (NumberMode == NumberModes.Double)
                settings.VMs.Add("vmFloat");

            if (RequiredMinValue != int.MinValue)
            {
                // The bound is inclusive, matching the server check, where only num <
                // RequiredMinValue fails.
                settings.VMs.Add("vmNumberGreater");
                settings.VPs["vmNumberGreater"] = RequiredMinValue;
            }
            if (RequiredMaxValue != int.MaxValue)
            {
                settings.VMs.Add("vmNumberLess");
                settings.VPs["vmNumberLess"] = RequiredMaxValue;
            }
        }
        /// <summary>
        /// Validates the item ensuring that it is visible, enabled and the control is in the validation group passed in, otherwise returns true
        /// </summary>
        /// <param name="validationGroup">The name of the validation group to validate</param>
        /// <param name="reason">Out parameter returning the reason for verificaiton when it fails</param>
        /// <returns>false for validation issues that can be solved conversationally (No invalid characters)</returns>
        public override bool Validate(string validationGroup, out string reason)
        {
            reason = string.Empty;
            if (!Visible || ReadOnly || !IsInValidationGroup(validationGroup))
                return true;
            // The TextSetting checks run first. A blank value then passes when RequiresValue is
            // false, and any other value that is not a number fails here.
            if (!base.Validate(validationGroup, out reason))
                return false;
            if (!RequiresValue && string.IsNullOrEmpty(TextBox.Text))
                return true;
            if (NumberMode == NumberModes.Integer)
            {
                int num;
                if (!int.TryParse(TextBox.Text, out num))
                {
                    reason = string.Format(GlobalString("@Validation_Number"), GlobalString(LabelResourceID));
                    return false;
                }
                // The max check comes before the min check. With both bounds crossed, which cannot
                // happen when min <= max, the max message would be reported.
                if (num > RequiredMaxValue)
                {
                    reason = string.Format(GlobalString("@Validation_NumberLessThan"), GlobalString(LabelResourceID), RequiredMaxValue);
                    return false;
                }
                if (num < RequiredMinValue)
                {
                    reason = string.Format(GlobalString("@Validation_NumberGreaterThan"), GlobalString(LabelResourceID), RequiredMinValue);
                    return false;
                }
            }
            else if (NumberMode == NumberModes.Double)
            {
                double num;
                if (!double.TryParse(TextBox.Text, out num))
                {
                    reason = string.Format(GlobalString("@Validation_Number"), GlobalString(LabelResourceID));
                    return false;
                }
                // Double values are compared against the int bounds. With a max of 10, 10.5 fails
                // and 10.0 passes.
                if (num > RequiredMaxValue)
                {
                    reason = string.Format(GlobalString("@Validation_NumberLessThan"), GlobalString(LabelResourceID), RequiredMaxValue);
                    return false;
                }
                if (num < RequiredMinValue)
                {
                    reason = string.Format(GlobalString("@Validation_NumberGreaterThan"), GlobalString(LabelResourceID), RequiredMinValue);
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// A setting with a textbox and a check box that accepts and validates a value from the UserInterface or throws an exception
    /// </summary>
    public class NumberCheckBoxSetting : NumberSetting
    {
        /// <summary>
        /// Gets or sets the checkbox
        /// </summary>
        public CheckBox CheckBox { get; set; }
        /// <summary>
        /// Gets or sets the resource ID of the label that appears with the checkbox
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Behavior")]
        public string CheckBoxResourceID { get; set; }
        /// <summary>
        /// Gets or sets if the field is required when the checkbox is checked
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Behavior")]
        public bool RequireValueIfChecked { get; set; }
        /// <summary>
        /// Creates a new instance of the NumberCheckBoxSetting class
        /// </summary>
        public NumberCheckBoxSetting()
        {
            CheckBox = new CheckBox();
        }
        /// <summary>
        /// Gets or sets the state of the checkbox
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public bool Checked
        {
            get { return CheckBox.Checked; }
            set { CheckBox.Checked = value; }
        }
        /// <summary>
        /// Creates controls
        /// </summary>
        protected override void CreateControls()
        {
            base.CreateControls();
            CheckBox.Text = GlobalString(CheckBoxResourceID);
            colSetting.Controls.Add(CheckBox);
        }
        /// <summary>
        /// Registers the client validation modules
        /// </summary>
        /// <param name="settings"></param>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
            base.RegisterClientModules(settings);
            // Like TextCheckBoxSetting, this always overwrites vmRequiredCheckbox with its own
            // checkbox ID.
            if (RequireValueIfChecked)
                settings.VMs.Add("vmRequiredIfChecked");
            settings.VPs["vmRequiredCheckbox"] = CheckBox.ClientID;
        }
        /// <summary>
        /// Validates the item ensuring that it is visible, enabled and the control is in the validation group passed in, otherwise returns true
        /// </summary>
        /// <param name="validationGroup">The name of the validation group to validate</param>
        /// <param name="reason">Out parameter returning the reason for verificaiton when it fails</param>
        /// <returns>false for validation issues that can be solved conversationally (No invalid characters)</returns>
        public override bool Validate(string validationGroup, out string reason)
        {
            reason = string.Empty;
            if (!Visible || ReadOnly || !IsInValidationGroup(validationGroup))
                return true;
            // The ticked-and-blank check runs before base, so its message is reported instead of
            // NotBlank.
            if (RequireValueIfChecked && CheckBox.Checked && TextBox.Text.IsNullOrEmpty())
            {
                reason = string.Format(GlobalString("@Validation_RequireValueIfChecked"), GlobalString(LabelResourceID));
                return false;
            }
            // An optional blank value passes here without base. Base would also accept it when
            // RequiresValue is false. This only applies when
            // RequireValueIfChecked is set and the box is not ticked.
            if (RequireValueIfChecked && !RequiresValue && TextBox.Text.IsNullOrEmpty())
                return true;
            if (!base.Validate(validationGroup, out reason))
                return false;
            return true;
        }
    }
}
