using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using EvbeDex.Common;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// Setting for selecting a time frame
    /// </summary>
    [ToolboxData("<{0}:TimeFrameSetting runat=\"server\" />")]
    public class TimeFrameSetting : NumberSetting
    {
        /// <summary>
        /// Constructor - creates the default settings
        /// </summary>
        public TimeFrameSetting()
        {
            // default controls
            CheckBox = new CheckBox();
            // Hidden by default so ShowCheckbox, which wraps Visible, starts false.
            CheckBox.Visible = false;
            DropDownList = new DropDownList();
        }

        /// <summary>
        /// DropDownList for selecting mode
        /// </summary>
        public DropDownList DropDownList { get; private set; }

        /// <summary>
        /// Optional checkbox for enabling/disabling
        /// </summary>
        public CheckBox CheckBox { get; private set; }

        /// <summary>
        /// Value of the current time frame input
        /// </summary>
        public TimeSpan Value
        {
            get
            {
                // Text that is empty or not an integer reads as zero, giving a zero TimeSpan and
                // no error.
                int iValue = 0;
                int.TryParse(TextBox.Text, out iValue);

                // Any unrecognised unit, or no selection, also gives a zero TimeSpan.
                switch (DropDownList.SelectedValue)
                {
                    case "seconds": return new TimeSpan(0, 0, iValue);
                    case "minutes": return new TimeSpan(0, iValue, 0);
                    case "hours": return new TimeSpan(iValue, 0, 0);
                    case "days": return new TimeSpan(iValue, 0, 0, 0);
                }
                return new TimeSpan();
            }
            set
            {
                // The drop-down items and text box must exist before they are assigned.
                EnsureChildControls();

                // TimeSpan's seconds represents a number of seconds between 0 and 59
                if (value.Seconds != 0)
                {
                    // The smallest non-zero part picks the unit, so the whole span is shown as an
                    // exact count: 1 min 30 s becomes "90" seconds.
                    DropDownList.SelectedValue = "seconds";
                    TextBox.Text = value.TotalSeconds.ToString();
                }
                else if (value.Minutes != 0)
                {
                    DropDownList.SelectedValue = "minutes";
                    // TotalMinutes is exact here because seconds are zero: 2 h 5 min becomes "125"
                    // minutes.
                    TextBox.Text = value.TotalMinutes.ToString();
                }
                else if (value.Hours != 0)
                {
                    DropDownList.SelectedValue = "hours";
                    TextBox.Text = value.TotalHours.ToString();
                }
                else if (value.Days != 0)
                {
                    // A whole number of days becomes a day count: 48 h shows as "2" days.
                    DropDownList.SelectedValue = "days";
                    TextBox.Text = value.TotalDays.ToString();
                }
                else
                {
                    // A zero span falls back to DefaultSelection; that value must be in the
                    // drop-down, or assigning SelectedValue throws.
                    DropDownList.SelectedValue = DefaultSelection;
                    TextBox.Text = "0";
                }
            }
        }

        /// <summary>
        /// Default number shown to user
        /// </summary>
        [Category("Appearance")]
        [DefaultValue("")]
        [Bindable(true)]
        public int DefaultNumber { get; set; }

        /// <summary>
        /// Default selection for frame type when no value is set (clear input, etc.)
        /// </summary>
        [Category("Appearance")]
        [Bindable(true)]
        [DefaultValue("minutes")]
        public string DefaultSelection { get; set; }

        /// <summary>
        /// Time frame modes
        /// </summary>
        public enum TimeFrameTypes
        {
            /// <summary>
            /// Seconds
            /// </summary>
            Seconds,
            /// <summary>
            /// Minutes
            /// </summary>
            Minutes,
            /// <summary>
            /// Hours
            /// </summary>
            Hours,
            /// <summary>
            /// Days
            /// </summary>
            Days,
            /// <summary>
            /// Seconds - Minutes
            /// </summary>
            SecondsThruMinutes,
            /// <summary>
            /// Seconds - Hours
            /// </summary>
            SecondsThruHours,
            /// <summary>
            /// Seconds - Days
            /// </summary>
            SecondsThruDays,
            /// <summary>
            /// Minutes - Hours
            /// </summary>
            MinutesThruHours,
            /// <summary>
            /// Minutes - Days
            /// </summary>
            MinutesThruDays,
            /// <summary>
            /// Hours - Days
            /// </summary>
            HoursThruDays
        };


        /// <summary>
        /// Mode of time frame settings
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(TimeFrameTypes.SecondsThruMinutes)]
        [Bindable(true)]
        public TimeFrameTypes TimeFrameType
        {
            get
            {
                // The code returns SecondsThruMinutes when no value is stored, the default that
                // the DefaultValue attribute names.
                if (ViewState["tf"] == null)
                    return TimeFrameTypes.SecondsThruMinutes;

                return (TimeFrameTypes)ViewState["tf"];
            }
            set { ViewState["tf"] = value; }
        }

        /// <summary>
        /// Whether to show the on/off checkbox
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Bindable(true)]
        public Boolean ShowCheckbox
        {
            get { return CheckBox.Visible; }
            set { CheckBox.Visible = value; }
        }
        /// <summary>
        /// ResourceID for the checkbox text (used for per language tweaking)
        /// </summary>
        [DefaultValue("")]
        [Bindable(true)]
        [Category("Behavior")]
        public string CheckBoxResourceID { get; set; }

        /// <summary>
        /// Whether a value is required when the checkbox is checked
        /// </summary>
        [Bindable(true)]
        [Category("Behavior")]
        [DefaultValue("")]
        public Boolean RequireValueIfChecked { get; set; }

        /// <summary>
        /// Whether to have the checkbox checked
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public Boolean Checked
        {
            get { return CheckBox.Checked; }
            set { CheckBox.Checked = value; }
        }

        /// <summary>
        /// Creates additional controls for component
        /// </summary>
        protected override void CreateControls()
        {
            base.CreateControls();

            // A pass-through space keeps the number box and the unit list from running together.
            colSetting.Controls.Add(new Literal { Text = " ", Mode = LiteralMode.PassThrough });
            colSetting.Controls.Add(DropDownList);
            // The checkbox text comes from the resource even while the checkbox is hidden.
            CheckBox.Text = GlobalString(CheckBoxResourceID);
            colSetting.Controls.Add(CheckBox);
        }

        protected override void OnInit(EventArgs e)
        {
            // Children are built before the drop-down is filled, so the drop-down is already in
            // the tree.
            EnsureChildControls();

            // The list is rebuilt on every init, so the units always match TimeFrameType; item
            // values must match the strings used by Value.
            DropDownList.Items.Clear();
            if (TimeFrameType == TimeFrameTypes.Seconds ||
                TimeFrameType == TimeFrameTypes.SecondsThruMinutes ||
                TimeFrameType == TimeFrameTypes.SecondsThruHours ||
                TimeFrameType == TimeFrameTypes.SecondsThruDays)
                DropDownList.Items.Add(ResourceManager.GetGlobalResourceString("@Seconds"), "seconds");

            if (TimeFrameType == TimeFrameTypes.Minutes ||
                TimeFrameType == TimeFrameTypes.SecondsThruMinutes ||
                TimeFrameType == TimeFrameTypes.SecondsThruHours ||
                TimeFrameType == TimeFrameTypes.SecondsThruDays ||
                TimeFrameType == TimeFrameTypes.MinutesThruHours ||
                TimeFrameType == TimeFrameTypes.MinutesThruDays)
                DropDownList.Items.Add(ResourceManager.GetGlobalResourceString("@Minutes"), "minutes");

            if (TimeFrameType == TimeFrameTypes.Hours ||
                TimeFrameType == TimeFrameTypes.SecondsThruHours ||
                TimeFrameType == TimeFrameTypes.SecondsThruDays ||
                TimeFrameType == TimeFrameTypes.MinutesThruHours ||
                TimeFrameType == TimeFrameTypes.MinutesThruDays ||
                TimeFrameType == TimeFrameTypes.HoursThruDays)
                DropDownList.Items.Add(ResourceManager.GetGlobalResourceString("@Hours"), "hours");

            if (TimeFrameType == TimeFrameTypes.Days ||
                TimeFrameType == TimeFrameTypes.SecondsThruDays ||
                TimeFrameType == TimeFrameTypes.MinutesThruDays ||
                TimeFrameType == TimeFrameTypes.HoursThruDays)
                DropDownList.Items.Add(ResourceManager.GetGlobalResourceString("@Days"), "days");

            // Zero means "no default", so a default of 0 cannot be preset this way.
            if (DefaultNumber != 0)
                TextBox.Text = DefaultNumber.ToString();
            
            // DefaultSelection must be a unit allowed by TimeFrameType, or assigning SelectedValue
            // throws.
            if(DefaultSelection.HasValue())
                DropDownList.SelectedValue = DefaultSelection;

            // Base init runs last, after the items and defaults are in place.
            base.OnInit(e);
        }

        #region Validation Overrides

        protected override void RegisterClientModules(ValidationSettings settings)
        {
            // Call base for hook...
            base.RegisterClientModules(settings);

            // Require a value when the checkbox is checked
            if (RequireValueIfChecked)
                settings.VMs.Add("vmRequiredIfChecked");

            // The checkbox client ID is always passed to the client module, even when the checkbox
            // check is not registered.
            settings.VPs["vmRequiredCheckbox"] = CheckBox.ClientID;
        }

        public override bool Validate(string validationGroup, out string reason)
        {
            reason = string.Empty;
            if (!Visible || ReadOnly || !IsInValidationGroup(validationGroup))
                return true;

            // Validate normal TextSetting stuff first 
            if (!base.Validate(validationGroup, out reason))
                return false;

            // Unchecked boxes skip this rule, so an empty value passes while the feature is
            // switched off.
            if (RequireValueIfChecked && CheckBox.Checked && TextBox.Text.IsNullOrEmpty())
            {
                // The message takes the field label as its first format argument.
                reason = String.Format(GlobalString("@Validation_RequireValueIfChecked"), GlobalString(LabelResourceID));
                return false;
            }

            // All things pass!
            return true;
        }

        #endregion
    }
}
