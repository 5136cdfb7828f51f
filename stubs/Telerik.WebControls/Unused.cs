// Stand-in for the Telerik.WebControls types that only helper overloads nothing calls name
// (RadHelper.Setup for the combo box, editor, spell checker, panel bar and upload progress area):
// just the members those overloads set, so that they compile. Nothing renders them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;

namespace Telerik.WebControls
{
	public class RadComboBox : Control
	{
		public string Skin { get; set; }
		public string SkinsPath { get; set; }
	}

	public class RadSpell : Control
	{
		public string Skin { get; set; }
		public string SkinsPath { get; set; }
		public string DictionaryPath { get; set; }
	}

	public class EditorTool
	{
		public string CommandName { get; set; }
	}

	public class EditorToolbar
	{
		private Dictionary<string, EditorTool> tools = new Dictionary<string, EditorTool>();

		public EditorTool this[string name]
		{
			get
			{
				if (!tools.ContainsKey(name))
					tools[name] = new EditorTool();
				return tools[name];
			}
		}

		public EditorToolbar Tools
		{
			get { return this; }
		}
	}

	public class EditorToolbarCollection
	{
		private Dictionary<string, EditorToolbar> toolbars = new Dictionary<string, EditorToolbar>();

		public EditorToolbar this[string name]
		{
			get
			{
				if (!toolbars.ContainsKey(name))
					toolbars[name] = new EditorToolbar();
				return toolbars[name];
			}
		}
	}

	public class RadEditor : Control
	{
		private EditorToolbarCollection toolbars = new EditorToolbarCollection();
		private RadSpell spell = new RadSpell();

		public bool EnableContextMenus { get; set; }
		public string SkinsPath { get; set; }
		/// <summary>
		/// Never read in this stub; the library's editor builds its toolbars from this file.
		/// </summary>
		public string ToolsFile { get; set; }
		public string Skin { get; set; }
		public bool EnableDocking { get; set; }
		public bool EnableClientSerialize { get; set; }
		public bool ShowSubmitCancelButtons { get; set; }
		public bool EnableServerSideRendering { get; set; }

		public EditorToolbarCollection Toolbars
		{
			get { return toolbars; }
		}

		public RadSpell RadSpell
		{
			get { return spell; }
		}
	}

	public class RadPanelItemCollection : IEnumerable
	{
		private List<RadPanelItem> list = new List<RadPanelItem>();

		public int Count
		{
			get { return list.Count; }
		}

		public void Add(RadPanelItem item)
		{
			list.Add(item);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class RadPanelItem : Control
	{
		private RadPanelItemCollection items = new RadPanelItemCollection();

		public string Text { get; set; }
		public bool Expanded { get; set; }
		public bool Selected { get; set; }
		public string Value { get; set; }

		public RadPanelItemCollection Items
		{
			get { return items; }
		}
	}

	public class RadPanelbar : Control
	{
		private RadPanelItemCollection items = new RadPanelItemCollection();

		public string Skin { get; set; }
		public string SkinsPath { get; set; }

		public RadPanelItemCollection Items
		{
			get { return items; }
		}
	}

	[Flags]
	public enum ProgressIndicators
	{
		TotalProgressBar = 1,
		CurrentFileName = 2,
		TimeEstimated = 4,
		TransferSpeed = 8
	}

	public class RadProgressArea : Control
	{
		public string Skin { get; set; }
		public string SkinsPath { get; set; }
		public bool DisplayCancelButton { get; set; }
		public ProgressIndicators ProgressIndicators { get; set; }
	}
}
