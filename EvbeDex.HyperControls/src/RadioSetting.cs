using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Web.UI;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// Radio Button Setting 
    /// </summary>
    public class RadioSetting : BaseSetting
    {
        public RadioButton RadioButton { get; private set; }

        /// <summary>
        /// The radio button is created in the constructor so the properties that wrap it work
        /// before child controls are built.
        /// </summary>
        public RadioSetting()
        {
            RadioButton = new RadioButton();
        }

        /// <summary>
        /// Resource ID for the radio button text (used for per language tweaking)
        /// </summary>
        [DefaultValue("")]
        [Bindable(true)]
        [Category("Behavior")]
        public string RadioButtonResourceID { get; set; }

        /// <summary>
        /// Internal radio checked value
        /// </summary>
        [Bindable(true)]
        [DefaultValue("")]
        [Category("Appearance")]
        public Boolean Checked
        {
            // Reads and writes pass straight through to the radio button, so markup attributes set
            // before control creation are kept.
            get { return RadioButton.Checked; }
            set { RadioButton.Checked = value; }
        }

        /// <summary>
        /// Determines if the control automalically posts back when changed
        /// </summary>
        [DefaultValue("")]
        [Bindable(true)]
        [Category("Appearance")]
        public Boolean AutoPostBack
        {
            get { return RadioButton.AutoPostBack; }
            set { RadioButton.AutoPostBack = value; }
        }

        /// <summary>
        /// Radio button group
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        [Bindable(true)]
        public String GroupName
        {
            get { return RadioButton.GroupName; }
            set { RadioButton.GroupName = value; }
        }

        /// <summary>
        /// Text
        /// </summary>
        [Category("Appearance")]
        [Bindable(true)]
        [DefaultValue("")]
        public String Text
        {
            get { return RadioButton.Text; }
            set { RadioButton.Text = value; }
        }

        /// <summary>
        /// Creates additional controls for component
        /// </summary>
        protected override void CreateControls()
        {
            base.CreateControls();

            // The ID follows the container ID, so it must be set before CreateControls runs.
            RadioButton.ID = ID + "_SettingRadio";
            // Set the radio text via resource.
            if (RadioButtonResourceID.HasValue())
            {
                // When a resource ID is given, it overrides any Text set in markup, because this
                // runs after the markup properties are applied.
                RadioButton.Text = GlobalString(RadioButtonResourceID);
            }
            // The radio button goes in the setting column, so the base label stays in the left
            // column.
            colSetting.Controls.Add(RadioButton);
        }

        #region ICompositeControlDesignerAccessor Implementation

        /// <summary>
        /// Focuses the container on this control
        /// </summary>
        public override void Focus()
        {
            // Focus is forwarded to the radio button because the container itself is not
            // focusable.
            RadioButton.Focus();
        }

        #endregion

        #region Validation stuff

        /// <summary>
        /// Custom settings container validation
        /// </summary>
        /// <param name="reason"></param>
        /// <returns>true if validation passes</returns>
        public override bool Validate(string validationGroup, out string reason)
        {
            reason = string.Empty;
            // Hidden, read-only or out-of-group controls pass without checks; visible ones also
            // always pass, since a radio button has no value to check.
            if (!Visible || ReadOnly || !IsInValidationGroup(validationGroup))
                return true;

            return true;
        }

        /// <summary>
        /// Registers no browser-side modules, so this control makes no client-side checks.
        /// </summary>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
        }
        #endregion


    }
}
