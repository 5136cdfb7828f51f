/*
 * A search phrase plus a map of field names to values; both stay null until a caller assigns them.
 */
using System.Web.UI;
using System.Web;
using System.Web.Security;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using RadMenuItem = Telerik.WebControls.RadMenuItem;
using System.Collections.Generic;

namespace SSWeb.HelperClasses {
	public class SearchFilter {
		public Dictionary<string, string> SearchFields;
		public string Phrase;
	}
}
