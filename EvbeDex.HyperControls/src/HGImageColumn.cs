using System;
using System.Web;
using System.Web.UI;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// Shows an image whose URL is the image URL format applied to the field, e.g. a skin folder
	/// plus "16x16/{0}"; an empty value shows no image.
	/// </summary>
	public class HGImageColumn : HGDataColumn
	{
		/// <summary>
		/// Draws the image at 16 by 16 pixels.
		/// </summary>
		public bool _fixedSize = false;

		public HGImageColumn(string DataField, string ImageUrlFormat)
		{
			this.DataField = DataField;
			DataFormatString = ImageUrlFormat;
			HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
		}

		public override string RenderedString(object dataItem, string gridname, int rowNum)
		{
			object value = DataBinder.GetPropertyValue(dataItem, DataField);
			if (value == null || value is DBNull || value.ToString().Length == 0)
				return "";
			return string.Format("<img src=\"{0}\" alt=\"\"{1} />", HttpUtility.HtmlAttributeEncode(string.Format(DataFormatString, value)), _fixedSize ? " width=\"16\" height=\"16\"" : "");
		}
	}
}
