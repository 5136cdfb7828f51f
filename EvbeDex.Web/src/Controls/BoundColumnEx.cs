using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// A BoundColumn whose cells' horizontal alignment is set by one property.
    /// </summary>
    public class BoundColumnEx : BoundColumn
    {
        /// <summary>
        /// The horizontal alignment of the column's item cells.
        /// </summary>
        public HorizontalAlign HorizontalAlign
        {
            get { return ItemStyle.HorizontalAlign; }
            set { ItemStyle.HorizontalAlign = value; }
        }
    }
}
