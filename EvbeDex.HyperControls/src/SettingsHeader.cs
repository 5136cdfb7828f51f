using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// Settings header for SettingsContainer controls
    /// </summary>
    public class SettingsHeader : BaseSetting
    {
        /// <summary>
        /// Mode of the header
        /// </summary>
        [Bindable(true)]
        [Category("Behavior")]
        [DefaultValue(Modes.BoldBlueUnderlined)]
        public Modes Mode { get; set; }

        /// <summary>
        /// Modes of the container for this header
        /// </summary>
        public enum Modes
        {
            /// <summary>
            /// BoldBlueUnderlined
            /// </summary>
            BoldBlueUnderlined,
            /// <summary>
            /// BoldAndBlue
            /// </summary>
            BoldAndBlue,
            /// <summary>
            /// RegularText
            /// </summary>
            RegularText,
            /// <summary>
            /// BoldText
            /// </summary>
            BoldText,
            /// <summary>
            /// RegularTextNoIndent
            /// </summary>
            RegularTextNoIndent
        }

        /// <summary>
        /// Gets the Text value
        /// </summary>
        public string Text
        {
            get
            {
                return colLabel.Text;
            }
            set
            {
                colLabel.Text = value;
            }
        }

        /// <summary>
        /// Creates the column label
        /// </summary>
        protected override void CreateControls()
        {
            // The ID follows the header ID, so it must be set before creation.
            colLabel.ID = ID + "_Label";
            // Mode is read only when the label is created, so later changes have no effect on the
            // CSS class.
            switch (Mode)
            {
                // An undefined Modes value sets no CSS class.
                case Modes.BoldAndBlue: colLabel.CssClass = "Header"; break;
                case Modes.BoldBlueUnderlined: colLabel.CssClass = "Header LinedHeader"; break;
                case Modes.RegularText: colLabel.CssClass = "Setting Indent"; break;
                case Modes.RegularTextNoIndent: colLabel.CssClass = "Setting"; break;
                case Modes.BoldText: colLabel.CssClass = "Indent"; break;
            }

            // Spans both the label and setting columns so the header runs across the whole row.
            colLabel.ColumnSpan = 2;
            if (!string.IsNullOrEmpty(LabelResourceID))
                colLabel.Text = GlobalString(LabelResourceID);
            // Added without a setting cell, so the row holds only this spanning cell.
            Controls.Add(colLabel);
        }

        #region ICompositeControlDesignerAccessor Implementation

        /// <summary>
        /// DISCARDED: All header controls cant have focus
        /// </summary>
        public override void Focus() { }

        #endregion

        /// <summary>
        /// Custom settings container validation
        /// </summary>
        /// <param name="reason"></param>
        /// <returns>True</returns>
        public override bool Validate(string validationGroup, out string reason)
        {
            //Headers always pass validation - nothing to validate in this control
            reason = string.Empty;
            // Always passes, even when a validation group is given, because a header has no input
            // to check.
            return true;
        }

        /// <summary>
        /// Registers no browser-side checks, so headers are ignored by client validation.
        /// </summary>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
        }
    }
}
