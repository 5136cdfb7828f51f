using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Web.UI;
using EvbeDex.Common;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// A container where HTML controls can be dynamically added and given labels and formatting
	/// </summary>
	public class ExtensibleSetting : BaseSetting
	{

        /// <summary>
        /// Called by asp.net after control is loaded into memory
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnInit(EventArgs e)
		{
		    // Base initialisation runs first so the cells exist before the "Setting" class is
		    // added to them.
		    base.OnInit(e);

            // Add css class for standard settings UI
            foreach (TableCell colCell in Controls)
                colCell.CssClass += " Setting";

            // The label is added at index 0 so it renders ahead of any controls already placed in
            // the row.
            CreateControls();

            // Marks the control as initialised once its child controls have been built.
            _initialized = true;
        }


        /// <summary>
        /// Gets the Label for Textsetting
        /// </summary>
        /// <value></value>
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

		#region ICompositeControlDesignerAccessor Implementation

		/// <summary>
		/// Left empty because this container has no single input to receive focus.
		/// </summary>
		public override void Focus() { }

		#endregion

        protected override void CreateControls()
        {
            // The ID is taken from the control ID at creation time, so the ID must be set before
            // init runs.
            colLabel.ID = ID + "_Label";
            colLabel.CssClass = "Indent Fixed";
            if (LabelResourceID.HasValue())
                colLabel.Text = GlobalString(LabelResourceID);
            Controls.AddAt(0, colLabel);
        }



		#region Rendering Stuff OVERRIDES

        protected override void Render(HtmlTextWriter writer)
        {
            // Only hides the label; it never makes it visible again, so a label hidden elsewhere
            // stays hidden.
            if (!ShowLabelColumn)
                colLabel.Visible = ShowLabelColumn;

            base.Render(writer);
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
            // Always passes; the dynamically added controls are not checked here.
            if (!Visible || ReadOnly || !IsInValidationGroup(validationGroup))
                return true;

            return true;
        }

        /// <summary>
        /// Registers no browser-side checks, matching the server-side validation that always
        /// passes.
        /// </summary>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
        }

        #endregion

	}
}
