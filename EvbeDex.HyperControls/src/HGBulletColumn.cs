/*
 * Grid column that renders each cell the way its base data column does, then wraps it in a div
 * with a CSS class. The class is "bullet" unless the three-argument constructor supplies another.
 * Cells are left-aligned by default.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvbeDex.Common;

namespace EvbeDex.HyperControls
{
	public class HGBulletColumn : HGDataColumn
	{
        public string BulletClass = "bullet";

        public HGBulletColumn() : base() {
            HorizontalAlign = HorizontalAlign.Left;
        }
		public HGBulletColumn(string DataField, string HeaderText) : this()
		{
			this.DataField = DataField;
			this.HeaderText = HeaderText;
		}

        public HGBulletColumn(string DataField, string HeaderText, string BulletClass) : this()
        {
            this.DataField = DataField;
            this.HeaderText = HeaderText;
            this.BulletClass = BulletClass;
        }

        /// <summary>
        /// With the default class and a base output of "Item", this returns &lt;div
        /// class='bullet'&gt;Item&lt;/div&gt;. BulletClass is inserted into the attribute
        /// unchanged.
        /// </summary>
        public override string RenderedString(object dataItem, string gridname, int rowNum) {
            return String.Format("<div class='{1}'>{0}</div>", base.RenderedString(dataItem, gridname, rowNum), BulletClass);
        }
	}
}
