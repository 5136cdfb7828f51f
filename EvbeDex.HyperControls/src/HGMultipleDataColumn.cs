/*
 * Extends the data column so that one cell can combine several properties of the bound item. A
 * comma-separated field list is split when it is set. For each row, every field's value is read
 * into a reused buffer and passed as positional arguments to the format string. With no fields
 * set, the base column renders the cell.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace EvbeDex.HyperControls
{
    public class HGMultipleDataColumn : HGDataColumn
    {
        public string DataFields
        {
            get { return _dataFields; }
            set
            {
                _dataFields = value;
                // Names are not trimmed, so "First, Last" keeps the leading space in " Last".
                _dataFieldArray = _dataFields.Split(',');
            }
        }
        protected string _dataFields = "";
        protected string[] _dataFieldArray = new string[] { };
        protected object[] tempvals;

        public HGMultipleDataColumn()
        {
        }

        /// <summary>
        /// Constructor that takes the data fields, the format string and the header text as parameters
        /// </summary>
        public HGMultipleDataColumn(string DataField, string FormatString, string HeaderText)
            : this()
        {
            DataFields = DataField;
            this.HeaderText = HeaderText;
            DataFormatString = FormatString;
        }

        /// <summary>
        /// Renders the string based on the DataBinding and Data FormatString
        /// </summary>
        public override string RenderedString(object dataItem, string gridname, int rowNum)
        {
            string ret = string.Empty;
            if (!string.IsNullOrEmpty(DataFields))
            {
                // The buffer belongs to the column instance and is reused across rows; it is only
                // reallocated when the number of fields changes.
                if (tempvals == null || tempvals.Length != _dataFieldArray.Length)
                {
                    tempvals = new object[_dataFieldArray.Length];
                }
                int i = 0;
                foreach (string s in _dataFieldArray)
                {
                    tempvals[i] = DataBinder.GetPropertyValue(dataItem, s);
                    i++;
                }

                // Placeholders map to fields by position: with DataFields "First,Last" and format
                // "{1}, {0}", Ann Smith renders as "Smith, Ann".
                ret = string.Format(DataFormatString, tempvals);
                if (DashOnEmpty && string.IsNullOrEmpty(ret))
                {
                    ret = DashString;
                }
                // Encoding runs after the dash substitution, so the dash string is encoded too.
                if (HtmlEncode)
                {
                    ret = HttpUtility.HtmlEncode(ret);
                }
                return ret;
            }
            else
            {
                return base.RenderedString(dataItem, gridname, rowNum);
            }
        }

    }
}
