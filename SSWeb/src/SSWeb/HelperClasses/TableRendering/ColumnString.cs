/*
 * A column type that adds nothing to ColumnBase beyond a public parameterless constructor.
 */
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SSWeb.HelperClasses.TableRendering
{
  public class ColumnString : ColumnBase
  {
    public ColumnString()
    { }
  }

}
