/*
 * A grid column that shows a dash in place of an empty or zero value, formatting through
 * DataFormatString when one is set.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Common;
using EvbeDex.HyperControls;

namespace EvbeDex.Web.Controls
{
    public class DashColumn : BoundColumnEx
    {
        protected override string FormatDataValue(object dataValue)
        {
            string s = "";
            // A null value shows as "-" when no format string is set.
            if (!string.IsNullOrEmpty(DataFormatString))
                s = string.Format(DataFormatString, dataValue);
            else
                s = dataValue != null ? dataValue.ToString() : "";
            // Only exact results count: "0" becomes "-", but "0.00" or " 0" produced by a format
            // string are kept as they are.
            if (s == "" || s == "0")
                s = "-";
            return s;
        }
    }
} // EvbeDex.Web.Controls
