/*
 * Formats a grid cell by reading the bound field, adding ResourcePrefixToAdd and swapping in a
 * global resource string when the lookup returns something else. With
 * OnlyTranslateItemsWithIndicators set, only keys starting with "@" or "#" are looked up, and a
 * leading "#" is dropped before the lookup.
 */
using System.Web.UI;
using EvbeDex.HyperControls;
using EvbeDex.Common;

namespace EvbeDex.Web.HyperControlsEx
{
    /// <summary>
    /// Displays a resource string after doing resource string lookup on the column's data.
    /// </summary>
    public class HGTranslatedColumn : HGDataColumn
    {
        public bool OnlyTranslateItemsWithIndicators = false;

        /// <summary>
        /// Added before the indicator check, so a prefix of "@" makes every value qualify for
        /// lookup.
        /// </summary>
        public string ResourcePrefixToAdd = string.Empty;

        public HGTranslatedColumn()
        {
            DataFormatString = "{0}";
        }
		
        public HGTranslatedColumn(string DataField, string HeaderText) : this()
        {
            DataFormatString = "{0}";
            this.DataField = DataField;
            this.HeaderText = HeaderText;
        }

        public override string RenderedString(object dataItem, string gridname, int rowNum)
        {
            object obj = DataBinder.GetPropertyValue(dataItem, DataField);

            // A null field value gives a key of the prefix alone.
            string lookup = ResourcePrefixToAdd + (obj == null ? string.Empty : obj.ToString());

            if (!OnlyTranslateItemsWithIndicators || lookup.StartsWith("@") || lookup.StartsWith("#"))
            {
                // Remove pound to not cause lookup failures
                if (lookup.StartsWith("#") && lookup.Length > 1)
                    lookup = lookup.Substring(1);

                string resource = ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent(lookup);

                // When the result equals the key, obj keeps the raw field value, without the
                // prefix and with any "#".
                if (!string.Equals(resource, lookup))
                    obj = resource;
            }

            string s = string.Format(DataFormatString, obj);

            if (DashOnEmpty)
            {
                // Tested after translation, so a resource that resolves to "" also shows
                // DashString.
                bool bEmpty = (obj == null || obj.ToString().Length == 0);
                if (bEmpty)
                    s = DashString;
            }

            return s;
        }
    }
}
