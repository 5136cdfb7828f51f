using System;
using System.ComponentModel;
using EvbeDex.Common.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// A setting with a textbox to accept and validate the field from the UserInterface or throw errors
    /// </summary>
    [ToolboxData("<{0}:TextSetting runat=\"server\" />")]
    public class TextSetting : BaseSetting
    {
        /// <summary>
        /// Gets the textbox
        /// </summary>
        public TextBox TextBox { get; private set; }
        /// <summary>
        /// Gets or sets the label when in read only mode
        /// </summary>
        public Label LabelForReadOnlyMode { get; private set; }
        /// <summary>
        /// Gets or sets the text of the textbox
        /// </summary>
        [Bindable(true), DefaultValue("")]
        [Category("Appearance")]
        public string Text
        {
            get
            {
                // While ReadOnly, the value comes from the label, which the setter keeps in step
                // with the textbox. Text posted back into the hidden textbox is not returned.
                if (!ReadOnly)
                    return TextBox.Text;
                else
                    return LabelForReadOnlyMode.Text;
            }
            set
            {
                // Both controls get the value, so switching ReadOnly later still shows the same
                // text.
                TextBox.Text = value;
                LabelForReadOnlyMode.Text = value;
            }
        }
        /// <summary>
        /// Gets or sets the number of columns for the text box
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue(14)]
        public int Columns
        {
            get { return TextBox.Columns; }
            set { TextBox.Columns = value; }
        }
        /// <summary>
        /// Gets or sets the maximum length of the text
        /// </summary>
        [Bindable(true), Category("Behavior"), DefaultValue(0)]
        public int MaxLength
        {
            get { return TextBox.MaxLength; }
            set { TextBox.MaxLength = value; }
        }
        /// <summary>
        /// Gets or sets if a value is required
        /// </summary>
        [Bindable(true), DefaultValue(false)]
        [Category("Appearance")]
        public bool RequiresValue { get; set; }
        /// <summary>
        /// These characters are rejected only when RequiresNoInvalidChars is set. A backslash is
        /// not in this list.
        /// </summary>
        private static char[] InvalidChars = new char[] { '/', ':', '*', '?', '|', '<', '>', '"' };
        /// <summary>
        /// Gets or sets if the value should be validated to ensure that it has no invalid characters for a filename
        /// </summary>
        [Bindable(true), DefaultValue(false)]
        [Category("Appearance")]
        public bool RequiresNoInvalidChars { get; set; }
        /// <summary>
        /// Gets or sets if the value should be validated to ensure that it has is NOT an email
        /// </summary>
        [Bindable(true), DefaultValue(false)]
        [Category("Appearance")]
        public bool RequiresNotEmail { get; set; }
        /// <summary>
        /// Gets or sets if the value should be validated to ensure that it is an email
        /// </summary>
        [Bindable(true), DefaultValue(false)]
        [Category("Appearance")]
        public bool RequiresEmail { get; set; }
        /// <summary>
        /// Gets or sets the ID of another BaseSetting on the page which when checked will make this non-blank required
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string RequiredIfChecked { get; set; }
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        private string _rightLabelResourceID;
        /// <summary>
        /// Gets or sets the right label resource id
        /// </summary>
        public string RightLabelResourceID
        {
            get { return _rightLabelResourceID; }
            set
            {
                _rightLabelResourceID = value;
                // Before CreateControls has run, the literal does not exist yet. The stored ID is
                // applied when the controls are built instead.
                if (_initialized)
                    _rightLabelLiteral.Text = " " + GlobalString(value);
            }
        }

        private LiteralControl _rightLabelLiteral;
        /// <summary>
        /// Gets the Literal Control that makes up the right label 1
        /// </summary>
        public LiteralControl RightLabelLiteral
        {
            get { return _rightLabelLiteral; }
        }
        /// <summary>
        /// Gets or sets the right label resource id
        /// </summary>
        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string RightLabelResourceID2 { get; set; }
        /// <summary>
        /// Gets or sets the value indicating what type of automatic completion should be supplied
        /// </summary>
        [Bindable(true), DefaultValue(AutoCompleteType.None), Category("Behavior")]
        public AutoCompleteType AutoCompleteType
        {
            get { return TextBox.AutoCompleteType; }
            set { TextBox.AutoCompleteType = value; }
        }

        /// <summary>
        /// Creates a new instance of the TextSetting class
        /// </summary>
        public TextSetting()
        {
            TextBox = new TextBox();
            LabelForReadOnlyMode = new Label();
        }

        /// <summary>
        /// Creates controls
        /// </summary>
        protected override void CreateControls()
        {
            base.CreateControls();
            // Child IDs are derived from the setting's ID. Two settings with the same ID in one
            // naming container would produce clashing child IDs.
            TextBox.ID = ID + "_SettingText";
            TextBox.CssClass = "text";
            colSetting.Controls.Add(TextBox);

            _rightLabelLiteral = new LiteralControl();
            // The literal is added even when empty, so that RightLabelLiteral and later
            // RightLabelResourceID changes always have a control to update.
            if (RightLabelResourceID.HasValue())
                _rightLabelLiteral.Text = " " + GlobalString(RightLabelResourceID);
            colSetting.Controls.Add(_rightLabelLiteral);

            if (RightLabelResourceID2.HasValue())
                colSetting.Controls.Add(new LiteralControl(" " + GlobalString(RightLabelResourceID2)));

            LabelForReadOnlyMode.ID = ID + "_ReadOnlyLabel";
            colSetting.Controls.Add(LabelForReadOnlyMode);
        }

        /// <summary>
        /// Gets the client ID of the control to focus in on for tabs
        /// </summary>
        /// <returns></returns>
        public override string GetClientIDForFocus()
        {
            return TextBox.ClientID;
        }

        /// <summary>
        /// Focuses this setting
        /// </summary>
        public override void Focus()
        {
            base.Focus();
            TextBox.Focus();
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
            // Read-only, hidden or out-of-group settings always pass, and reason stays empty.
            // Callers can therefore treat true with an empty reason as "nothing to report".
            if (ReadOnly || !IsInValidationGroup(validationGroup) || !Visible)
                return true;

            // Checks run in a fixed order and stop at the first failure, so only one reason is
            // reported. A blank required value with no invalid characters reports NotBlank, not
            // InvalidChars.
            if (RequiresNoInvalidChars && TextBox.Text.IndexOfAny(InvalidChars) != -1)
            {
                reason = string.Format(GlobalString("@Validation_InvalidChars"), GlobalString(LabelResourceID));
                return false;
            }
            if (RequiresValue && TextBox.Text.IsNullOrEmpty())
            {
                reason = string.Format(GlobalString("@Validation_NotBlank"), GlobalString(LabelResourceID));
                return false;
            }
            // The email format is checked only when RequiresValue is also set. With RequiresEmail
            // alone, any text passes this server check, although the client still gets vmEmail.
            if (RequiresValue && RequiresEmail && !EvbeDex.Common.Text.EmailParser.IsValidEmail(TextBox.Text))
            {
                reason = string.Format(GlobalString("@Validation_Email"), GlobalString(LabelResourceID));
                return false;
            }
            // This check only looks for an '@' anywhere in the text, so "a@b" and "@" both fail
            // it.
            if (RequiresNotEmail && TextBox.Text.Contains("@"))
            {
                reason = string.Format(GlobalString("@Validation_NotEmail"), GlobalString(LabelResourceID));
                return false;
            }
            if (RequiredIfChecked.HasValue())
            {
                // The checkbox is looked up only among the siblings in the parent's naming
                // container. If the ID is missing or names a control that is not a
                // CheckBoxSetting, this rule is skipped without any error.
                CheckBoxSetting requiredIfChecked = Parent.FindControl(RequiredIfChecked) as CheckBoxSetting;
                if (requiredIfChecked != null && requiredIfChecked.Checked && TextBox.Text.IsNullOrEmpty())
                {
                    reason = string.Format(GlobalString("@Validation_RequiredIfChecked"), GlobalString(LabelResourceID));
                    return false;
                }
            }
            // MaxLength 0 means no limit here, matching the TextBox default. With MaxLength 10, an
            // 11-character value fails and the message receives 10 as its second argument.
            if (MaxLength != 0 && TextBox.Text.Length > MaxLength)
            {
                reason = string.Format(GlobalString("@Validation_TooLong"), GlobalString(LabelResourceID), MaxLength);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Renders the editing HTML for a textbox
        /// </summary>
        /// <param name="output"></param>
        protected override void Render(HtmlTextWriter output)
        {
            // Visibility is decided at render time, so ReadOnly may be changed at any point before
            // rendering. Only one of the textbox and the label is emitted.
            TextBox.Visible = !ReadOnly;
            LabelForReadOnlyMode.Visible = ReadOnly;
            base.Render(output);
        }
        /// <summary>
        /// Registers the client validation modules
        /// </summary>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
            // vmOptional is added only when no value is required. Subclasses such as
            // PasswordSetting remove it again after calling this base method, so they must call
            // base first.
            if (!RequiresValue)
                settings.VMs.Add("vmOptional");
            settings.vcID = TextBox.ClientID;
            if (RequiresValue)
                settings.VMs.Add("vmNotBlank");
            if (RequiresNotEmail)
                settings.VMs.Add("vmNotEmail");
            if (RequiresEmail)
                settings.VMs.Add("vmEmail");
            if (RequiresNoInvalidChars)
                settings.VMs.Add("vmNoInvalidChars");
            if (RequiredIfChecked.HasValue())
            {
                CheckBoxSetting requiredIfChecked = Parent.FindControl(RequiredIfChecked) as CheckBoxSetting;
                if (requiredIfChecked != null)
                {
                    settings.VMs.Add("vmRequiredIfChecked");
                    // This parameter key is shared with TextCheckBoxSetting and
                    // NumberCheckBoxSetting, which write their own CheckBox.ClientID to it after
                    // base. The subclass checkbox wins if both are set.
                    settings.VPs["vmRequiredCheckbox"] = requiredIfChecked.CheckBox.ClientID;
                }
            }
            // The vmRequired flag is always written, true or false, so the client can tell
            // optional from required even when no other module is added.
            settings.VPs["vmRequired"] = RequiresValue;
        }
    }
    /// <summary>
    /// A setting with a textbox and a check box that accepts and validates a value from the UserInterface or throws an exception
    /// </summary>
    public class TextCheckBoxSetting : TextSetting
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
        /// Creates a new instance of the TextCheckBoxSetting class
        /// </summary>
        public TextCheckBoxSetting()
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
            if (RequireValueIfChecked)
                settings.VMs.Add("vmRequiredIfChecked");
            // The checkbox ID is always sent, even when RequireValueIfChecked is false. This
            // overwrites any ID the base set from RequiredIfChecked.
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
            // The guard repeats the base guard, so a skipped setting returns true here without
            // running base.
            if (!base.Validate(validationGroup, out reason))
                return false;
            // This adds one rule on top of the TextSetting checks: when the own checkbox is
            // ticked, a blank value fails even if RequiresValue is false.
            if (RequireValueIfChecked && CheckBox.Checked && TextBox.Text.IsNullOrEmpty())
            {
                reason = string.Format(GlobalString("@Validation_RequireValueIfChecked"), GlobalString(LabelResourceID));
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// A setting with a password style textbox to accept and validate the field from the UserInterface or throw errors
    /// </summary>
    public class PasswordSetting : TextSetting
    {
        /// <summary>
        /// Gets or sets the id of the setting which must match this one.
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string RequiredMatchField { get; set; }

        /// <summary>
        /// Creates a new instance of the PasswordSetting class
        /// </summary>
        public PasswordSetting()
        {
            // Set in the constructor so the password mode is in place before any markup properties
            // or child creation.
            TextBox.TextMode = TextBoxMode.Password;
        }
        /// <summary>
        /// Registers the client validation modules
        /// </summary>
        /// <param name="settings"></param>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
            base.RegisterClientModules(settings);

            // Password fields never get vmOptional on the client, even when RequiresValue is
            // false.
            if (settings.VMs.Contains("vmOptional"))
                settings.VMs.Remove("vmOptional");

            if (RequiredMatchField.HasValue())
            {
                TextSetting requiredMatchField = Parent.FindControl(RequiredMatchField) as TextSetting;
                if (requiredMatchField != null)
                {
                    settings.VMs.Add("vmMustMatch");
                    // The client gets the other field's localized label for its message, plus that
                    // field's textbox client ID to compare against.
                    settings.VPs["vmMustMatch"] = GlobalString(requiredMatchField.LabelResourceID);
                    settings.VPs["vmMustMatchField"] = requiredMatchField.TextBox.ClientID;
                }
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
            if (!base.Validate(validationGroup, out reason))
                return false;

            if (RequiredMatchField.HasValue())
            {
                TextSetting requiredMatchField = this.Parent.FindControl(RequiredMatchField) as TextSetting;
                // The comparison uses Text on both settings, so a read-only partner compares its
                // label text. A partner that cannot be found is not compared at all.
                if (requiredMatchField != null && requiredMatchField.Text != this.Text)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A setting with a checkbox to accept and validate the field from the UserInterface
    /// </summary>
    public class CheckBoxSetting : BaseSetting
    {
        /// <summary>
        /// Gets or sets the checkbox
        /// </summary>
        public CheckBox CheckBox { get; private set; }
        /// <summary>
        /// Creates a new instance of the CheckBoxSetting class
        /// </summary>
        public CheckBoxSetting()
        {
            CheckBox = new CheckBox();
        }
        /// <summary>
        /// Gets or sets the CheckBox Resource ID
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Behavior")]
        public string CheckBoxResourceID { get; set; }
        /// <summary>
        /// Gets or sets if the Setting is checked
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public bool Checked
        {
            get { return CheckBox.Checked; }
            set { CheckBox.Checked = value; }
        }
        /// <summary>
        /// Gets or sets the AutoPostBack property for the setting checkbox
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public bool AutoPostBack
        {
            get { return CheckBox.AutoPostBack; }
            set { CheckBox.AutoPostBack = value; }
        }
        /// <summary>
        /// Gets or sets the text around the checkbox
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string Text
        {
            get { return CheckBox.Text; }
            set { CheckBox.Text = value; }
        }

        /// <summary>
        /// Creates controls
        /// </summary>
        protected override void CreateControls()
        {
            base.CreateControls();
            CheckBox.ID = ID + "_SettingCheck";
            if (CheckBoxResourceID.HasValue())
                CheckBox.Text = GlobalString(CheckBoxResourceID);
            colSetting.Controls.Add(CheckBox);
        }

        /// <summary>
        /// Focuses this control
        /// </summary>
        public override void Focus()
        {
            // Unlike the other settings, this does not call base.Focus. Only the checkbox receives
            // focus.
            CheckBox.Focus();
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
            // A checkbox has no server-side rule, so this always returns true.
            if (!Visible || ReadOnly || !IsInValidationGroup(validationGroup))
                return true;
            return true;
        }
        /// <summary>
        /// Registers the client validation modules
        /// </summary>
        /// <param name="settings"></param>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
        }
    }
    /// <summary>
    /// Setting that allows two drop downs to be displayed with a seperator label inbetween.  Both of the drop downs may be populated with any values and the item names
    /// may be controlled I.E. to control what text appears in the drop downs.
    /// </summary>
    public class DoubleDropDownSetting : BaseSetting
    {
        /// <summary>
        /// The first drop down containing the items
        /// </summary>
        public DropDownList DropDownList1 = new DropDownList();
        /// <summary>
        /// The second drop down containing the items
        /// </summary>
        public DropDownList DropDownList2 = new DropDownList();
        /// <summary>
        /// Creates a new instance of the DoubleDropDownSetting class
        /// </summary>
        public DoubleDropDownSetting()
        {
        }
        /// <summary>
        /// Gets or sets the resource ID of the seperator label in between the two drop downs
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string SeperatorResourceID { get; set; }
        /// <summary>
        /// Gets the ListItemCollection for the first drop down
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public ListItemCollection Items1 => DropDownList1.Items;

        /// <summary>
        /// Gets the ListItemCollection for the second drop down
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public ListItemCollection Items2 => DropDownList2.Items;

        /// <summary>
        /// Gets or sets the selected value for the first drop down
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string SelectedValue1
        {
            get { return DropDownList1.SelectedValue; }
            set { DropDownList1.SelectedValue = value; }
        }
        /// <summary>
        /// Gets or sets the selected value for the second drop down
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public string SelectedValue2
        {
            get { return DropDownList2.SelectedValue; }
            set { DropDownList2.SelectedValue = value; }
        }
        /// <summary>
        /// Gets the Selected ListItem for the first drop down
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public ListItem SelectedItem1 => DropDownList1.SelectedItem;

        /// <summary>
        /// Gets the Selected ListItem for the second drop down
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public ListItem SelectedItem2 => DropDownList2.SelectedItem;

        /// <summary>
        /// Gets or sets the selected index for the first dropdown
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public int SelectedIndex1
        {
            get { return DropDownList1.SelectedIndex; }
            set { DropDownList1.SelectedIndex = value; }
        }
        /// <summary>
        /// Gets or sets the selected index for the second dropdown
        /// </summary>
        [Bindable(true), DefaultValue(""), Category("Appearance")]
        public int SelectedIndex2
        {
            get { return DropDownList2.SelectedIndex; }
            set { DropDownList2.SelectedIndex = value; }
        }

        /// <summary>
        /// Creates controls
        /// </summary>
        protected override void CreateControls()
        {
            base.CreateControls();

            DropDownList1.ID = this.ID + "_SettingDropDown1";
            colSetting.Controls.Add(DropDownList1);
            // The separator literal is always added. With no SeperatorResourceID the result of
            // GlobalString is placed between the two spaces.
            colSetting.Controls.Add(new LiteralControl(" " + GlobalString(SeperatorResourceID) + " "));

            DropDownList2.ID = this.ID + "_SettingDropDown2";
            colSetting.Controls.Add(DropDownList2);
        }

        /// <summary>
        /// Focuses this setting
        /// </summary>
        public override void Focus()
        {
            base.Focus();
            DropDownList1.Focus();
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
            return true;
        }
        /// <summary>
        /// Registers the client validation modules
        /// </summary>
        /// <param name="settings"></param>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
            // Only the first drop-down is registered as the validated control, and no validation
            // modules are added.
            settings.vcID = DropDownList1.ClientID;
        }
    }
}
