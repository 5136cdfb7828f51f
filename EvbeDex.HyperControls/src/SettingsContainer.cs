using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// Surrounds SettingsHeader controls and derived active controls into a standard aligned format.
    /// Contains a column label and a column setting for active controls.
    /// Contains column span for headers.
    /// </summary>
    [ToolboxData("<{0}:SettingsContainer runat=\"server\" />")]
    public class SettingsContainer : Table
    {
        private bool _showLabelColumn = true;

        /// <summary>
        /// Adds an extra margin above the table rows
        /// </summary>
        [DefaultValue("")]
        [Bindable(true)]
        [Category("Behavior")]
        public Boolean MarginTop { get; set; }

        /// <summary>
        /// When true, each setting control will be separated by its own table (preventing label mis-alignment when a control shrinks/expands in the row)
        /// </summary>
        [Bindable(true)]
        [DefaultValue(false)]
        [Category("Behavior")]
        public Boolean AutoSeparateRows { get; set; }

        /// <summary>
        /// When true, settings in this container show their label column
        /// </summary>
        [Bindable(true)]
        [DefaultValue(true)]
        [Category("Behavior")]
        public Boolean ShowLabelColumn
        {
            get { return _showLabelColumn; }
            set { _showLabelColumn = value; }
        }

        /// <summary>
        /// Gets or sets the short label column
        /// </summary>
        public Boolean ShortLabelColumn { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsContainer()
        {
            CssClass = "SettingsContainer";
        }

        /// <summary>
        /// Pushes the container's label-column flags onto each child setting before the children
        /// render; headers are skipped because they span both columns and have no label column of
        /// their own.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            foreach (Control colControl in Controls)
            {
                // Only direct children are visited, so a setting nested inside another control
                // does not receive the container's flags.
                var lBase = colControl as BaseSetting;
                if (lBase != null && !(lBase is SettingsHeader))
                {
                    lBase.ShowLabelColumn = ShowLabelColumn;
                    lBase.ShortLabelColumn = ShortLabelColumn;
                }
            }

            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Kept before the margin class is appended, so the secondary tables opened between
            // rows carry the base class without " SCMarginTop".
            string strStoredClass = CssClass;
            // The margin class is appended on every render and never removed, so a second render
            // of the same instance would append it again.
            if (MarginTop)
                CssClass += " SCMarginTop";

            if (!AutoSeparateRows)
            {
                base.Render(writer);
            }
            else
            {
                // Closes the current table and opens a new one, so each run of settings between
                // headers gets its own table and its columns align independently of other runs.
                string tableBreak = String.Format("</table><table border=\"0\" class=\"{0} SCSecondary\">", strStoredClass);
                bool bLastControlSetting = false;

                RenderBeginTag(writer);
                foreach (Control colCtrl in Controls)
                {
                    if (colCtrl is SettingsHeader)
                    {
                        // Splits only when settings came before this header; a header right after
                        // another header or at the start needs no extra break, which avoids empty
                        // tables.
                        if (bLastControlSetting)
                            writer.Write(tableBreak);

                        colCtrl.RenderControl(writer);

                        // Always splits after a header, so the header row sits in a table of its
                        // own.
                        writer.Write(tableBreak);
                        bLastControlSetting = false;
                    }
                    else
                    {
                        colCtrl.RenderControl(writer);
                        bLastControlSetting = true;
                    }
                }
                // Closes whichever table the last split opened, so the begin and end tags stay
                // balanced.
                RenderEndTag(writer);
            }
        }
    }
}
