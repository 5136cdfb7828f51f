using System;
using System.Web;
using System.Web.UI;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// The row template of a CheckBoxSelectorColumn: a checkbox named GridName + "chkSelected" whose
    /// value is the row's ValueField, so the header's SetChecked finds every row box by that name and
    /// the form posts the values of the checked rows.
    /// </summary>
    public class CheckBoxSelectorItem : ITemplate
    {
        public string ValueField { get; set; } = "";
        public string FormName { get; set; } = "";
        public string GridName { get; set; } = "";

        public void InstantiateIn(Control container)
        {
            LiteralControl checkBox = new LiteralControl();
            checkBox.DataBinding += delegate(object sender, EventArgs e)
            {
                object value = DataBinder.Eval(((IDataItemContainer)checkBox.NamingContainer).DataItem, ValueField);
                checkBox.Text = String.Format("<input type=\"checkbox\" name=\"{0}chkSelected\" value=\"{1}\" />", GridName, HttpUtility.HtmlAttributeEncode(Convert.ToString(value)));
            };
            container.Controls.Add(checkBox);
        }
    }
}
