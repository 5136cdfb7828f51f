// Stand-in for the window family of the Telerik.WebControls library: RadWindowManager holding
// RadWindow popups (nested in it in markup, runat="server"). Each window renders as a hidden box with a title bar
// and an iframe; page script opens one with radopen(url, windowID) and a page shown inside gets
// its window with GetRadWindow() (see RadControls.js).
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls
{
	[Flags]
	public enum RadWindowBehaviorFlags
	{
		Close = 1,
		Move = 2
	}

	public class RadWindowManager : Control
	{
		public string Skin { get; set; }
		public string SkinsPath { get; set; }

		public ChildList<RadWindow> Windows
		{
			get { return new ChildList<RadWindow>(this); }
		}

	}

	public class RadWindow : Control
	{
		public RadWindowBehaviorFlags Behavior { get; set; }
		public bool ShowContentDuringLoad { get; set; }
		public bool VisibleStatusbar { get; set; }
		public string Title { get; set; }
		public string NavigateUrl { get; set; }
		public Unit Width { get; set; }
		public Unit Height { get; set; }

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			int w = Width.IsEmpty ? 400 : (int)Width.Value;
			int h = Height.IsEmpty ? 300 : (int)Height.Value;
			ClientScripts.Register(this, "(function () { var w = RadWindowInit('" + ClientID + "','" + ID + "'); w.SetSize(" + w + "," + h + ");"
				+ (string.IsNullOrEmpty(NavigateUrl) ? "" : " w.SetUrl('" + HttpUtility.JavaScriptStringEncode(ResolveUrl(NavigateUrl)) + "');") + " })();");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div id=\"" + ClientID + "\" class=\"RadWindow\"><div class=\"rwTitle\"><a href=\"#\" class=\"rwClose\""
				+ ((Behavior & RadWindowBehaviorFlags.Close) == 0 && Behavior != 0 ? " style=\"display:none\"" : "") + ">&times;</a><span class=\"rwTitleText\">"
				+ HttpUtility.HtmlEncode(Title) + "</span></div><iframe name=\"" + ID + "\" frameborder=\"0\" style=\"width:100%;border:0\"></iframe></div>");
		}
	}
}
