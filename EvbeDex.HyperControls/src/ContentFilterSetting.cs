/*
 * Renders a multi-line text setting as one cell spanning both table columns, with a drop-down list
 * and resource-based label text placed above the text box. The constructor sets the text-box
 * defaults and turns the label column off. CreateControls builds the cell's content, and
 * OnPreRender picks the cell's CSS class.
 */
using System;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Web.UI;
using EvbeDex.Common;
using System.Web.UI.HtmlControls;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// Multi-line text setting with a drop-down list, spanning both columns
    /// </summary>
    public class ContentFilterSetting : TextSetting
    {

        [DefaultValue(12)]
        [Bindable(true)]
        [Category("Appearance")]
        public int Rows
        {
            get { return TextBox.Rows; }
            set { TextBox.Rows = value; }
        }

        /// <summary>
        /// Public field created together with the control, so callers can fill its items;
        /// CreateControls adds it as the first child of the container.
        /// </summary>
        public DropDownList DropDownList = new DropDownList();

        public ContentFilterSetting()
        {
            // Default control settings
            TextBox.Style["width"] = "375px";
            TextBox.Rows = 4;
            TextBox.TextMode = TextBoxMode.MultiLine;
            ShowLabelColumn = false;
        }

        protected override void CreateControls()
        {
            colSetting.ID = ID + "_Setting";
            HtmlGenericControl container = new HtmlGenericControl();
            container.Attributes["class"] = "ContentFilterContainer";
            colSetting.Controls.Add(container);
            // Spans both columns because the constructor hides the label column; the label text is
            // written inside this cell instead.
            colSetting.ColumnSpan = 2;
            DropDownList.CssClass = "ContentDropDown";
            container.Controls.Add(DropDownList);
            // Opens a span that the literal added after the right labels closes. The label texts
            // and the line break therefore sit inside one span, so keep the two literals paired.
            container.Controls.Add(new LiteralControl("<span class='Label'>" + GlobalString(LabelResourceID)));
            if (RightLabelResourceID.HasValue())
            {
                container.Controls.Add(new LiteralControl(" " + GlobalString(RightLabelResourceID)));
            }
            if (RightLabelResourceID2.HasValue())
            {
                container.Controls.Add(new LiteralControl(" " + GlobalString(RightLabelResourceID2)));
            }
            container.Controls.Add(new LiteralControl("<br /></span>"));
            // Child IDs are built from this control's ID plus a suffix, so they stay distinct when
            // several settings share a page.
            TextBox.ID = ID + "_SettingText";
            TextBox.CssClass = "text";
            container.Controls.Add(TextBox);
            LabelForReadOnlyMode.ID = ID + "_ReadOnlyLabel";
            container.Controls.Add(LabelForReadOnlyMode);
            Controls.Add(colSetting);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Set after the base call so this class is the one rendered. SettingsContainer copies
            // its ShortLabelColumn into each child in its own OnPreRender, which runs before this
            // one.
            colSetting.CssClass = ShortLabelColumn ? "Setting" : "Indent Setting";
        }
    }
}
