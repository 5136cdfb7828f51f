/*
 * Reports whether a row's data item is flagged as new or deleted by reading the named boolean
 * properties through DataBinder. An empty field name turns that check off and yields false.
 */
using System.Web.UI;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// Summary description for HGFlagsColumn.
    /// </summary>
    public class HGFlagsColumn
    {
        public string NewField = "";
        public string DeletedField = "";

        public HGFlagsColumn(string NewField)
        {
            this.NewField = NewField;
        }

        public HGFlagsColumn(string NewField, string DeletedField)
        {
            this.NewField = NewField;
            this.DeletedField = DeletedField;
        }

        public bool IsNew(object dataItem, string gridname, int rowNum)
        {
            if (string.IsNullOrEmpty(this.NewField)) return false;
            // The property value is cast straight to bool, so the bound property must hold a
            // boolean.
            return (bool)DataBinder.GetPropertyValue(dataItem, NewField);
        }

        public bool IsDeleted(object dataItem, string gridname, int rowNum)
        {
            if (string.IsNullOrEmpty(this.DeletedField)) return false;
            return (bool)DataBinder.GetPropertyValue(dataItem, DeletedField);
        }
    }
}
