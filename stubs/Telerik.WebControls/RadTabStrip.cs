// Stand-in for the tab strip family of the Telerik.WebControls library: RadTabStrip with its Tab
// items, joined (MultiPageID) to a RadMultiPage of PageView sections. Clicking a tab shows the page
// view with the same index, client-side; both controls keep the selected index in a hidden field,
// so it survives postbacks. Markup: Tab controls nested in the strip, PageView controls in the
// multipage (runat="server").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;

namespace Telerik.WebControls
{
	/// <summary>The child controls of type T of a control, in order.</summary>
	public class ChildList<T> : IEnumerable where T : Control
	{
		private Control owner;

		internal ChildList(Control owner)
		{
			this.owner = owner;
		}

		private List<T> List
		{
			get
			{
				List<T> list = new List<T>();
				foreach (Control c in owner.Controls)
					if (c is T)
						list.Add((T)c);
				return list;
			}
		}

		public int Count
		{
			get { return List.Count; }
		}

		public T this[int index]
		{
			get { return List[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}
	}

	public class Tab : Control
	{
		public string Text
		{
			get { return (string)ViewState["Text"]; }
			set { ViewState["Text"] = value; }
		}

		/// <summary>ID of the page view the tab stands for (as given in markup).</summary>
		public string PageViewID
		{
			get { return (string)ViewState["PageViewID"]; }
			set { ViewState["PageViewID"] = value; }
		}
	}

	public class RadTabStrip : Control, IPostBackDataHandler
	{
		public string Skin { get; set; }
		public string SkinsPath { get; set; }

		public ChildList<Tab> Tabs
		{
			get { return new ChildList<Tab>(this); }
		}

		public int SelectedIndex
		{
			get { return ViewState["SelectedIndex"] == null ? 0 : (int)ViewState["SelectedIndex"]; }
			set { ViewState["SelectedIndex"] = value; }
		}

		public Tab SelectedTab
		{
			get { return SelectedIndex >= 0 && SelectedIndex < Tabs.Count ? Tabs[SelectedIndex] : null; }
		}

		/// <summary>UniqueID of the RadMultiPage whose page views the tabs switch.</summary>
		public string MultiPageID
		{
			get { return (string)ViewState["MultiPageID"]; }
			set { ViewState["MultiPageID"] = value; }
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			int index;
			if (int.TryParse(postCollection[postDataKey], out index))
				SelectedIndex = index;
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ClientScripts.Register(this);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			Control multiPage = string.IsNullOrEmpty(MultiPageID) ? null : Page.FindControl(MultiPageID);
			string mp = multiPage == null ? "" : multiPage.ClientID;
			writer.Write("<div id=\"" + ClientID + "\" class=\"RadTabStrip\"><input type=\"hidden\" id=\"" + ClientID + "_sel\" name=\"" + UniqueID + "\" value=\"" + SelectedIndex + "\" /><ul>");
			int i = 0;
			foreach (Tab tab in Tabs)
			{
				if (tab.Visible)
					writer.Write("<li><a href=\"#\" data-tab=\"" + i + "\"" + (i == SelectedIndex ? " class=\"rtsSelected\"" : "") + " onclick=\"return RadTabStripSelect('" + ClientID + "'," + i + ",'" + mp + "');\">" + tab.Text + "</a></li>");
				i++;
			}
			writer.Write("</ul></div>");
		}
	}

	public class PageView : Control
	{
	}

	public class RadMultiPage : Control, IPostBackDataHandler
	{
		public int SelectedIndex
		{
			get { return ViewState["SelectedIndex"] == null ? 0 : (int)ViewState["SelectedIndex"]; }
			set { ViewState["SelectedIndex"] = value; }
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			int index;
			if (int.TryParse(postCollection[postDataKey], out index))
				SelectedIndex = index;
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div id=\"" + ClientID + "\"><input type=\"hidden\" id=\"" + ClientID + "_sel\" name=\"" + UniqueID + "\" value=\"" + SelectedIndex + "\" />");
			int i = 0;
			foreach (PageView view in new ChildList<PageView>(this))
			{
				if (view.Visible)
				{
					writer.Write("<div id=\"" + view.ClientID + "\" data-pv=\"" + i + "\"" + (i == SelectedIndex ? "" : " style=\"display:none\"") + ">");
					view.RenderControl(writer);
					writer.Write("</div>");
				}
				i++;
			}
			writer.Write("</div>");
		}
	}
}
