/*
 * Field-only types describing grid data: a SuperHyperData holds row objects, each row holds column
 * entries and URLs, and ColumnWidth records bounds and flags. With no logic, field names define
 * any serialized shape.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;

namespace EvbeDex.HyperControls {
	public class SuperHyperData {
		public SuperHyperRow[] rows;
		public string[] checkedRows;
		public int totalRows;
		public string dirtyKey;
		public string labelText;
	}
	public class SuperHyperRow {
		public string uid;
		public int rowNumber;
		public bool d;
		public bool n;
		public SuperHyperColumn[] columns;
		public string[] urls;
	}
	public class ColumnWidth {
		public int min;
		public int max;
		public bool percent;
		public bool locked;
	}
	public class SuperHyperColumn {
		public string v;
		public string c;
	}
}
