/*
 * Wraps a CheckBoxSelectorItem as the column's item template and forwards ValueField, FormName and
 * GridName to it. Setting FormName or GridName also rebuilds the header checkbox markup. Its
 * onclick passes the form name, the new checked state and the row checkbox name prefix to the
 * SetChecked script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// A grid column that renders a selection checkbox for each row, with a header
    /// checkbox that checks or clears all of the row checkboxes at once.
    /// </summary>
    public class CheckBoxSelectorColumn : TemplateColumn
    {
        private CheckBoxSelectorItem viewItem;

        /// <summary>
        /// Initializes the CheckBoxSelectorColumn.
        /// </summary>
        public CheckBoxSelectorColumn()
            : base()
        {
            viewItem = new CheckBoxSelectorItem();
            // The same item instance serves as the template and as the store behind the forwarding
            // properties.
            this.ItemTemplate = viewItem;

            this.HeaderStyle.HorizontalAlign = HorizontalAlign.Center;
            this.HeaderStyle.CssClass = "selector";
            this.ItemStyle.CssClass = "selector";
        }

        public string ValueField
        {
            get { return viewItem.ValueField; }
            set { viewItem.ValueField = value; }
        }

        public string FormName
        {
            get
            {
                return viewItem.FormName;
            }
            set
            {
                viewItem.FormName = value;

                // Built from the current GridName, so the header is complete only once both
                // properties are set; setting them in either order gives the same markup.
                HeaderText = String.Format("<input type=\"checkbox\" name=\"{0}chkSelected_all\" onclick=\"SetChecked('{1}', this.checked, '{0}chkSelected')\" />", GridName, value);
            }
        }

        public string GridName
        {
            get
            {
                return viewItem.GridName;
            }
            set
            {
                viewItem.GridName = value;

                HeaderText = String.Format("<input type=\"checkbox\" name=\"{0}chkSelected_all\" onclick=\"SetChecked('{1}', this.checked, '{0}chkSelected')\" />", value, FormName);
            }
        }
    }
}
