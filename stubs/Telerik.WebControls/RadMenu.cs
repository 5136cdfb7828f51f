// Stand-in for the menu family of the Telerik.WebControls library (RadMenu, the context menu,
// RadMenuItemCollection, the ItemClick event and its args, the animation and group settings).
// RadMenuItem itself is the first commit's SSWeb/src/Telerik/WebControls/Telerik.WebControls.RadMenuItem.cs,
// built into this assembly; the other half of that partial class is below.
// Markup: items are nested directly inside the menu or inside an item, as child controls
// (runat="server"); attributes that name no property (Requires, MenuID, ...) go into Attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SSWeb.Library.HelperClasses;

namespace Telerik.WebControls
{
	public enum AnimationType
	{
		None
	}

	/// <summary>Expand/collapse animation of a menu; the stand-in shows and hides at once.</summary>
	public class MenuAnimation
	{
		public AnimationType Type { get; set; }
	}

	/// <summary>Layout of an item's child group: vertical offset and height (scrolls when set).</summary>
	public class MenuGroupSettings
	{
		public int OffsetY { get; set; }
		public Unit Height { get; set; }
	}

	public delegate void RadMenuEventHandler(object sender, RadMenuEventArgs e);

	public class RadMenuEventArgs : EventArgs
	{
		private RadMenuItem item;

		public RadMenuEventArgs(RadMenuItem item)
		{
			this.item = item;
		}

		public RadMenuItem Item
		{
			get { return item; }
		}
	}

	/// <summary>
	/// The menu items of a menu or item: its child RadMenuItem controls. Items added in code after the
	/// markup was built are remembered by the owner's view state and made again on postback.
	/// </summary>
	public class RadMenuItemCollection : IEnumerable
	{
		private BasePageControl owner;
		private List<RadMenuItem> added = new List<RadMenuItem>();

		internal RadMenuItemCollection(BasePageControl owner)
		{
			this.owner = owner;
		}

		private List<RadMenuItem> List
		{
			get
			{
				List<RadMenuItem> list = new List<RadMenuItem>();
				foreach (Control c in owner.Controls)
					if (c is RadMenuItem)
						list.Add((RadMenuItem)c);
				return list;
			}
		}

		public int Count
		{
			get { return List.Count; }
		}

		public RadMenuItem this[int index]
		{
			get { return List[index]; }
		}

		public void Add(RadMenuItem item)
		{
			owner.Controls.Add(item);
			if (owner.Tracking)
				added.Add(item);
		}

		public IEnumerator GetEnumerator()
		{
			return List.GetEnumerator();
		}

		/// <summary>Every attribute and added child of the items added in code.</summary>
		internal object Save()
		{
			if (added.Count == 0)
				return null;
			ArrayList state = new ArrayList();
			foreach (RadMenuItem item in added)
			{
				List<string> pairs = new List<string>();
				foreach (string key in item.Attributes.Keys)
				{
					pairs.Add(key);
					pairs.Add(item.Attributes[key]);
				}
				item.SetAttributesDirty();
				state.Add(new Pair(pairs.ToArray(), item.Items.Save()));
			}
			return state;
		}

		internal void Load(object state)
		{
			if (state == null)
				return;
			foreach (Pair p in (ArrayList)state)
			{
				RadMenuItem item = new RadMenuItem();
				Add(item);
				string[] pairs = (string[])p.First;
				for (int i = 0; i < pairs.Length; i += 2)
					item.Attributes[pairs[i]] = pairs[i + 1];
				item.Items.Load(p.Second);
			}
		}

		internal RadMenuItem Find(string uniqueID)
		{
			foreach (RadMenuItem item in List)
			{
				if (item.UniqueID == uniqueID)
					return item;
				RadMenuItem found = item.Items.Find(uniqueID);
				if (found != null)
					return found;
			}
			return null;
		}

		internal void Render(HtmlTextWriter writer, RadMenu menu, MenuGroupSettings group)
		{
			StringBuilder style = new StringBuilder();
			if (group != null && group.OffsetY != 0)
				style.AppendFormat("margin-top:{0}px;", group.OffsetY);
			if (group != null && !group.Height.IsEmpty)
				style.AppendFormat("max-height:{0};overflow-y:auto;", group.Height);
			writer.Write(style.Length > 0 ? "<ul style=\"" + style + "\">" : "<ul>");
			foreach (RadMenuItem item in List)
			{
				if (!item.Visible)
					continue;
				if (item.IsSeparator)
				{
					writer.Write("<li class=\"rmSeparator\"><hr /></li>");
					continue;
				}
				string href = "#";
				if (!string.IsNullOrEmpty(item.NavigateUrl))
					href = item.NavigateUrl;
				else if (item.PostBack && item.Items.Count == 0)
					href = menu.Page.ClientScript.GetPostBackClientHyperlink(menu, item.UniqueID);
				writer.Write("<li" + (item.Items.Count > 0 ? " class=\"rmParent\"" : "") + ">");
				if (item.Enabled)
					writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(href) + "\"" + (string.IsNullOrEmpty(item.Target) ? "" : " target=\"" + HttpUtility.HtmlAttributeEncode(item.Target) + "\"") + (href == "#" ? " onclick=\"return false;\"" : "") + ">");
				else
					writer.Write("<a class=\"rmDisabled\">");
				if (!string.IsNullOrEmpty(item.ImageUrl))
					writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(item.ImageUrl) + "\" alt=\"\" /> ");
				writer.Write(item.Text);
				writer.Write("</a>");
				if (item.Items.Count > 0)
					item.Items.Render(writer, menu, item.GroupSettings);
				writer.Write("</li>");
			}
			writer.Write("</ul>");
		}
	}

	/// <summary>
	/// A menu bar, or (IsContext) a context menu shown by the script object named by its ClientID
	/// ({ClientID}.Show(evt)). An item without a URL posts back to the menu, which raises ItemClick.
	/// </summary>
	public class RadMenu : BasePageControl, IPostBackEventHandler, INamingContainer
	{
		private RadMenuItemCollection items;
		private MenuAnimation expandAnimation = new MenuAnimation();
		private MenuAnimation collapseAnimation = new MenuAnimation();

		public event RadMenuEventHandler ItemClick;

		public RadMenuItemCollection Items
		{
			get
			{
				if (items == null)
					items = new RadMenuItemCollection(this);
				return items;
			}
		}

		public string Skin { get; set; }
		public string SkinsPath { get; set; }
		public bool EnableScreenBoundaryDetection { get; set; }
		public int ExpandDelay { get; set; }
		public int CollapseDelay { get; set; }
		public string ContextMenuElementID { get; set; }
		public bool IsContext { get; set; }

		public MenuAnimation ExpandAnimation
		{
			get { return expandAnimation; }
		}

		public MenuAnimation CollapseAnimation
		{
			get { return collapseAnimation; }
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			RadMenuItem item = Items.Find(eventArgument);
			if (item != null && ItemClick != null)
				ItemClick(this, new RadMenuEventArgs(item));
		}

		protected override object SaveViewState()
		{
			object a = base.SaveViewState();
			object b = Items.Save();
			return a == null && b == null ? null : new Pair(a, b);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair p = savedState as Pair;
			if (p == null)
				return;
			base.LoadViewState(p.First);
			Items.Load(p.Second);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ClientScripts.Register(this, "window." + ClientID + " = RadMenuInit('" + ClientID + "');");
			Page.ClientScript.GetPostBackEventReference(this, "");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div id=\"" + ClientID + "\" class=\"RadMenu" + (IsContext ? " RadMenuContext\" style=\"display:none\"" : "\"") + ">");
			Items.Render(writer, this, null);
			writer.Write("</div>");
		}
	}

	/// <summary>The members the callers use that the first commit's half of RadMenuItem lacks.</summary>
	public partial class RadMenuItem
	{
		private RadMenuItemCollection items;
		private MenuGroupSettings groupSettings = new MenuGroupSettings();

		public RadMenuItem(string text)
		{
			Text = text;
		}

		public RadMenuItemCollection Items
		{
			get
			{
				if (items == null)
					items = new RadMenuItemCollection(this);
				return items;
			}
		}

		public MenuGroupSettings GroupSettings
		{
			get { return groupSettings; }
		}

		public bool IsSeparator
		{
			get { return Attributes["IsSeparator"] != null && Convert.ToBoolean(Attributes["IsSeparator"]); }
			set { Attributes["IsSeparator"] = value.ToString(); }
		}

		/// <summary>Whether an item without a URL posts back; true unless set.</summary>
		public bool PostBack
		{
			get { return Attributes["PostBack"] == null || Convert.ToBoolean(Attributes["PostBack"]); }
			set { Attributes["PostBack"] = value.ToString(); }
		}

		/// <summary>A copy of the item's attributes and group settings, without its child items.</summary>
		public RadMenuItem Clone()
		{
			RadMenuItem copy = new RadMenuItem();
			foreach (string key in Attributes.Keys)
				copy.Attributes[key] = Attributes[key];
			copy.groupSettings.OffsetY = groupSettings.OffsetY;
			copy.groupSettings.Height = groupSettings.Height;
			return copy;
		}

		protected override object SaveViewState()
		{
			object a = base.SaveViewState();
			object b = Items.Save();
			return a == null && b == null ? null : new Pair(a, b);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair p = savedState as Pair;
			if (p == null)
				return;
			base.LoadViewState(p.First);
			Items.Load(p.Second);
		}
	}
}
