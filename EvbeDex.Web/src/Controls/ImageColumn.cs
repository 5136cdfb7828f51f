/*
 * A grid column that shows each row's bound field as a centred image, treating the value as the
 * image URL.
 */
namespace EvbeDex.Web.Controls
{
	using System.Web.UI;
	using System.Web.UI.WebControls;

	public class ImageColumn : BoundColumnEx
	{
		public ImageColumn()
			: base()
		{
			this.HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;
		}

        [
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Bindable(true)
        ]
		public string ImageUrlField
		{
			// Reads and writes the inherited DataField, so setting either name changes the same
			// binding.
			get { return this.DataField; }
			set
			{
				this.DataField = value;
			}
		}

        protected override string FormatDataValue(object dataValue)
		{
			// The value is attribute-encoded before going into src; a null value throws here
			// because ToString is called on it.
			return string.Format("<img src=\"{0}\" align='absMiddle' border='0' />", System.Web.HttpUtility.HtmlAttributeEncode(dataValue.ToString()));
		}
	}
}
