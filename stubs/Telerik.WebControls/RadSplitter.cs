// Stand-in for the splitter family of the Telerik.WebControls library: RadSplitter laying out its
// RadPane and RadSplitBar children (nested in markup, runat="server") side by side (Vertical) or stacked
// (Horizontal) in a table, honouring the panes' Width, Height and Visible.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	public enum RadSplitterOrientation
	{
		Vertical,
		Horizontal
	}

	public class RadSplitter : Control
	{
		public string Skin { get; set; }
		public string SkinsPath { get; set; }
		public Unit Width { get; set; }
		public Unit Height { get; set; }
		public RadSplitterOrientation Orientation { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			bool vertical = Orientation == RadSplitterOrientation.Vertical;
			writer.Write("<table id=\"" + ClientID + "\" class=\"RadSplitter\" cellspacing=\"0\" cellpadding=\"0\" style=\""
				+ (Width.IsEmpty ? "" : "width:" + Width + ";") + (Height.IsEmpty ? "" : "height:" + Height + ";") + "\">");
			if (vertical)
				writer.Write("<tr>");
			foreach (Control c in Controls)
			{
				if (!c.Visible || !(c is RadPane || c is RadSplitBar))
					continue;
				RadPane pane = c as RadPane;
				string style = pane == null ? (vertical ? "width:4px;" : "height:4px;") + "background:#ccc"
					: (pane.Width.IsEmpty ? "" : "width:" + pane.Width + ";") + (pane.Height.IsEmpty ? "" : "height:" + pane.Height + ";") + "vertical-align:top";
				writer.Write((vertical ? "" : "<tr>") + "<td id=\"" + c.ClientID + "\" style=\"" + style + "\">");
				c.RenderControl(writer);
				writer.Write("</td>" + (vertical ? "" : "</tr>"));
			}
			writer.Write((vertical ? "</tr>" : "") + "</table>");
		}
	}

	public class RadPane : Control
	{
		public Unit Width { get; set; }
		public Unit Height { get; set; }
	}

	public class RadSplitBar : Control
	{
	}
}
