using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// Summary description for CheckBoxListSetting.
    /// A general setting item for configuring an CheckBoxList control
    /// </summary>
    [ToolboxData("<{0}:TextSetting runat=\"server\" />")]
    public class CheckBoxListSetting : BaseSetting
    {
        /// <summary>
        /// Embeded CheckBoxList
        /// </summary>        
        public CheckBoxList CheckBoxList = new CheckBoxList();
        /// <summary>
        /// Label for the ReadOnly Mode
        /// </summary>
        public Label LabelForReadOnlyMode = new Label();

        /// <summary>
        /// Exposes the list's own items, so adding here adds to the rendered checkboxes.
        /// </summary>
        [Category("Appearance"), DefaultValue(""), Bindable(true)]
        public ListItemCollection Items
        {
            get { return this.CheckBoxList.Items; }
        }
        [Category("Appearance"), DefaultValue(1), Bindable(true)]
        public int RepeatColumns
        {
            get { return this.CheckBoxList.RepeatColumns; }
            set { this.CheckBoxList.RepeatColumns = value; }
        }
        [Category("Appearance"), DefaultValue(RepeatLayout.Flow), Bindable(true)]
        public RepeatLayout RepeatLayout
        {
            get { return this.CheckBoxList.RepeatLayout; }
            set { this.CheckBoxList.RepeatLayout = value; }
        }
        [Category("Appearance"), DefaultValue(RepeatDirection.Vertical), Bindable(true)]
        public RepeatDirection RepeatDirection
        {
            get { return this.CheckBoxList.RepeatDirection; }
            set { this.CheckBoxList.RepeatDirection = value; }
        }

        /// <summary>
        /// Overrided the CreateChildControles and allow to use TextBox directly
        /// </summary>
        protected override void CreateControls()
        {
            base.CreateControls();
            // Both child controls are added every time; Render decides which one is visible.
            this.CheckBoxList.ID = this.ID + "_SettingCheckBox";  // don't want to conflict with other control IDs
            this.colSetting.Controls.Add(this.CheckBoxList);

            this.LabelForReadOnlyMode.ID = this.ID + "_ReadOnlyLabel";
            this.colSetting.Controls.Add(this.LabelForReadOnlyMode);
        }

        /// <summary>
        /// Focuses the row first, then moves focus onto the checkbox list itself.
        /// </summary>
        public override void Focus()
        {
            base.Focus();
            this.CheckBoxList.Focus();
        }

        /// <summary>
        /// Validate the current control
        /// </summary>
        /// <param name="validationGroup"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public override bool Validate(string validationGroup, out string reason)
        {
            reason = string.Empty;
            // There is no content rule: every path returns true, whatever is checked.
            if (!this.Visible || ReadOnly || !this.IsInValidationGroup(validationGroup)) return true;

            return true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // The CheckboxList style class is applied only for table layout; in flow layout any
            // CssClass set before is kept.
            if (this.CheckBoxList.RepeatLayout == RepeatLayout.Table)
            {
                this.CheckBoxList.CssClass = "CheckboxList";
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// Render the final HTML
        /// </summary>
        /// <param name="output"></param>
        protected override void Render(HtmlTextWriter output)
        {
            // Visibility is set at render time so a ReadOnly change made late in the page cycle
            // still takes effect.
            this.CheckBoxList.Visible = !ReadOnly;
            this.LabelForReadOnlyMode.Visible = ReadOnly;

            base.Render(output);
        }
        /// <summary>
        /// Register the client script modules.  Saves on clienthandler if we use the default id
        /// </summary>
        /// <param name="settings"></param>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
            // Only the checkbox list's client id is registered; the base client modules are not
            // added.
            settings.vcID = CheckBoxList.ClientID;
        }
    }
}
