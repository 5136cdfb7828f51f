// Stand-in for the tree family of the Telerik.WebControls library: RadTreeView, RadTreeNode,
// RadTreeNodeCollection, RadTreeNodeEventArgs, ExpandMode. Nodes render as nested lists, expand and
// collapse client-side, and are kept in view state. A ServerSideCallBack node without children
// posts back when expanded and the tree raises NodeExpand for it.
//
// LoadContentFile reads this layout (the app's App_Data/Navigation/*.xml):
//   <Tree>
//     <Node Text="@Reports" Value="Reports" ImageUrl="folder.gif" Expanded="true">
//       <Node Text="..." Value="..." NavigateUrl="%VPath%/Client/frmViewReports.aspx" Target="..." Requires="SITEADMIN" />
//     </Node>
//   </Tree>
// Text, Value, NavigateUrl, ImageUrl, Target, Expanded and ExpandMode set the node's properties;
// any other attribute (Requires, ClientSideCommand, ...) goes into node.Attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;

namespace Telerik.WebControls
{
	/// <summary>
	/// This stub defines only two modes, whereas the library's tree also has a ServerSide mode; a
	/// content file naming ExpandMode="ServerSide" therefore makes the Enum.Parse in LoadNodes
	/// throw here.
	/// </summary>
	public enum ExpandMode
	{
		ClientSide,
		ServerSideCallBack
	}

	public class RadTreeNodeEventArgs : EventArgs
	{
		private RadTreeNode node;

		public RadTreeNodeEventArgs(RadTreeNode node)
		{
			this.node = node;
		}

		public RadTreeNode NodeClicked
		{
			get { return node; }
		}
	}

	public class RadTreeNodeCollection : ICollection
	{
		private RadTreeNode owner;
		private List<RadTreeNode> list = new List<RadTreeNode>();

		internal RadTreeNodeCollection(RadTreeNode owner)
		{
			this.owner = owner;
		}

		public int Count
		{
			get { return list.Count; }
		}

		public RadTreeNode this[int index]
		{
			get { return list[index]; }
		}

		public void Add(RadTreeNode node)
		{
			node.Parent = owner;
			list.Add(node);
		}

		public void Remove(RadTreeNode node)
		{
			list.Remove(node);
		}

		public void Clear()
		{
			list.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)list).CopyTo(array, index);
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}
	}

	public class RadTreeNode
	{
		private RadTreeNodeCollection nodes;
		private AttributeCollection attributes = new AttributeCollection(new StateBag(true));

		public RadTreeNode()
		{
			nodes = new RadTreeNodeCollection(this);
			Visible = true;
		}

		public RadTreeNode(string text, string value) : this()
		{
			Text = text;
			Value = value;
		}

		public RadTreeNode(string text, string value, string navigateUrl) : this(text, value)
		{
			NavigateUrl = navigateUrl;
		}

		public string Text { get; set; }
		public string Value { get; set; }
		private string navigateUrl = "";
		/// <summary>"" when the node has no URL (a folder or a placeholder node).</summary>
		public string NavigateUrl { get { return navigateUrl; } set { navigateUrl = value ?? ""; } }
		public string ImageUrl { get; set; }
		public string Target { get; set; }
		public bool Expanded { get; set; }
		public ExpandMode ExpandMode { get; set; }
		public bool Selected { get; set; }
		public bool Visible { get; set; }

		/// <summary>The node that holds this one; null at the top of the tree.</summary>
		public RadTreeNode Parent { get; internal set; }

		/// <summary>Custom attributes, rendered on the node's element; null when absent.</summary>
		public AttributeCollection Attributes
		{
			get { return attributes; }
		}

		public RadTreeNodeCollection Nodes
		{
			get { return nodes; }
		}

		internal object Save()
		{
			List<string> pairs = new List<string>();
			foreach (string key in attributes.Keys)
			{
				pairs.Add(key);
				pairs.Add(attributes[key]);
			}
			ArrayList children = new ArrayList();
			foreach (RadTreeNode n in nodes)
				children.Add(n.Save());
			return new object[] { new string[] { Text, Value, NavigateUrl, ImageUrl, Target }, Expanded, (int)ExpandMode, Selected, Visible, pairs.ToArray(), children };
		}

		internal static RadTreeNode Load(object state)
		{
			object[] s = (object[])state;
			string[] f = (string[])s[0];
			RadTreeNode node = new RadTreeNode(f[0], f[1], f[2]);
			node.ImageUrl = f[3];
			node.Target = f[4];
			node.Expanded = (bool)s[1];
			node.ExpandMode = (ExpandMode)(int)s[2];
			node.Selected = (bool)s[3];
			node.Visible = (bool)s[4];
			string[] pairs = (string[])s[5];
			for (int i = 0; i < pairs.Length; i += 2)
				node.attributes[pairs[i]] = pairs[i + 1];
			foreach (object child in (ArrayList)s[6])
				node.nodes.Add(Load(child));
			return node;
		}
	}

	public class RadTreeView : Control, IPostBackEventHandler, IPostBackDataHandler
	{
		public delegate void RadTreeViewEventHandler(object o, RadTreeNodeEventArgs e);

		private RadTreeNodeCollection nodes = new RadTreeNodeCollection(null);

		/// <summary>
		/// NodeExpand is the only server event this stub raises. The library's tree also raises
		/// NodeClick, which has no counterpart here, because a click on a node's text only runs
		/// RadTreeSelect in the browser.
		/// </summary>
		public event RadTreeViewEventHandler NodeExpand;

		public string Skin { get; set; }
		public string SkinsPath { get; set; }
		public int ExpandDelay { get; set; }

		/// <summary>Folder that node ImageUrls (bare file names) are taken from.</summary>
		public string ImagesBaseDir
		{
			get { return (string)ViewState["ImagesBaseDir"]; }
			set { ViewState["ImagesBaseDir"] = value; }
		}

		public RadTreeNodeCollection Nodes
		{
			get { return nodes; }
		}

		public RadTreeNode FindNodeByValue(string value)
		{
			return Find(nodes, value);
		}

		private static RadTreeNode Find(RadTreeNodeCollection col, string value)
		{
			foreach (RadTreeNode node in col)
			{
				if (node.Value == value)
					return node;
				RadTreeNode found = Find(node.Nodes, value);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>Replaces the nodes by those of an XML file (layout in the header comment).</summary>
		public void LoadContentFile(string virtualPath)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(HostingEnvironment.MapPath(virtualPath));
			nodes.Clear();
			LoadNodes(doc.DocumentElement, nodes);
		}

		private static void LoadNodes(XmlElement parent, RadTreeNodeCollection col)
		{
			foreach (XmlNode x in parent.ChildNodes)
			{
				XmlElement e = x as XmlElement;
				if (e == null || e.Name != "Node")
					continue;
				RadTreeNode node = new RadTreeNode();
				foreach (XmlAttribute a in e.Attributes)
				{
					switch (a.Name)
					{
						case "Text": node.Text = a.Value; break;
						case "Value": node.Value = a.Value; break;
						case "NavigateUrl": node.NavigateUrl = a.Value; break;
						case "ImageUrl": node.ImageUrl = a.Value; break;
						case "Target": node.Target = a.Value; break;
						case "Expanded": node.Expanded = bool.Parse(a.Value); break;
						case "ExpandMode": node.ExpandMode = (ExpandMode)Enum.Parse(typeof(ExpandMode), a.Value); break;
						default: node.Attributes[a.Name] = a.Value; break;
					}
				}
				col.Add(node);
				LoadNodes(e, node.Nodes);
			}
		}

		/// <summary>The node at a path of indexes such as "0_2_1".</summary>
		private RadTreeNode NodeAt(string path)
		{
			RadTreeNode node = null;
			RadTreeNodeCollection col = nodes;
			foreach (string part in path.Split('_'))
			{
				int i;
				if (!int.TryParse(part, out i) || i < 0 || i >= col.Count)
					return null;
				node = col[i];
				col = node.Nodes;
			}
			return node;
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			RadTreeNode node = NodeAt(eventArgument);
			if (node != null && NodeExpand != null)
				NodeExpand(this, new RadTreeNodeEventArgs(node));
		}

		/// <summary>Takes the expanded state the client kept in the hidden field.</summary>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string state = postCollection[postDataKey];
			if (state == null)
				return false;
			// Only the expanded state comes back from the hidden field. A node picked in the
			// browser never sets Selected on the server, whereas the library's tree keeps its
			// selected node across postbacks.
			List<string> open = new List<string>(state.Split(','));
			SetExpanded(nodes, "", open);
			return false;
		}

		private static void SetExpanded(RadTreeNodeCollection col, string prefix, List<string> open)
		{
			for (int i = 0; i < col.Count; i++)
			{
				string path = prefix + i;
				if (col[i].Nodes.Count > 0)
					col[i].Expanded = open.Contains(path);
				SetExpanded(col[i].Nodes, path + "_", open);
			}
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override object SaveViewState()
		{
			ArrayList list = new ArrayList();
			foreach (RadTreeNode n in nodes)
				list.Add(n.Save());
			return new Pair(base.SaveViewState(), list);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair p = (Pair)savedState;
			base.LoadViewState(p.First);
			nodes.Clear();
			foreach (object n in (ArrayList)p.Second)
				nodes.Add(RadTreeNode.Load(n));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ClientScripts.Register(this, "window." + ClientID + " = { SelectedNode: null };");
			Page.ClientScript.GetPostBackEventReference(this, "");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			List<string> open = new List<string>();
			writer.Write("<div id=\"" + ClientID + "\" class=\"RadTreeView\">");
			RenderNodes(writer, nodes, "", open, false);
			writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_state\" name=\"" + UniqueID + "\" value=\"" + string.Join(",", open.ToArray()) + "\" /></div>");
		}

		private void RenderNodes(HtmlTextWriter writer, RadTreeNodeCollection col, string prefix, List<string> open, bool hidden)
		{
			writer.Write(hidden ? "<ul style=\"display:none\">" : "<ul>");
			for (int i = 0; i < col.Count; i++)
			{
				RadTreeNode node = col[i];
				string path = prefix + i;
				if (!node.Visible)
					continue;
				bool children = node.Nodes.Count > 0;
				bool expanded = children && node.Expanded;
				if (expanded)
					open.Add(path);
				writer.Write("<li id=\"" + ClientID + "_n" + path + "\" data-value=\"" + HttpUtility.HtmlAttributeEncode(node.Value) + "\"");
				foreach (string key in node.Attributes.Keys)
					writer.Write(" " + key + "=\"" + HttpUtility.HtmlAttributeEncode(node.Attributes[key]) + "\"");
				writer.Write("><span class=\"rtToggle\"");
				if (children)
					writer.Write(" onclick=\"RadTreeToggle('" + ClientID + "','" + path + "');\">" + (expanded ? "&minus;" : "+"));
				else if (node.ExpandMode == ExpandMode.ServerSideCallBack)
					writer.Write(" onclick=\"" + Page.ClientScript.GetPostBackEventReference(this, path) + "\">+");
				else
					writer.Write(">");
				writer.Write("</span>");
				if (!string.IsNullOrEmpty(node.ImageUrl))
					writer.Write("<img src=\"" + HttpUtility.HtmlAttributeEncode(ImagesBaseDir + node.ImageUrl) + "\" alt=\"\" /> ");
				writer.Write("<a href=\"" + HttpUtility.HtmlAttributeEncode(string.IsNullOrEmpty(node.NavigateUrl) ? "#" : node.NavigateUrl) + "\"");
				if (!string.IsNullOrEmpty(node.Target))
					writer.Write(" target=\"" + HttpUtility.HtmlAttributeEncode(node.Target) + "\"");
				writer.Write(" onclick=\"RadTreeSelect('" + ClientID + "','" + path + "');" + (string.IsNullOrEmpty(node.NavigateUrl) ? "return false;" : "") + "\"><span class=\"rtText" + (node.Selected ? " rtSelected" : "") + "\">" + node.Text + "</span></a>");
				if (children)
					RenderNodes(writer, node.Nodes, path + "_", open, !expanded);
				writer.Write("</li>");
			}
			writer.Write("</ul>");
		}
	}
}
