using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.WebControls;
using EvbeDex.Common;

namespace EvbeDex.Web
{
	/// <summary>
	/// Contains Helper methods usefull with working with various Telerik Controls
	/// </summary>
	public class RadHelper
	{
		public static string BaseNamespace = "SMWeb05.";

		#region RadComboBox Functions

		public static void Setup(RadComboBox rcb, Page thePage)
		{
			rcb.Skin = "Combobox";
			rcb.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
		}

		#endregion

		#region RadMenu Functions

		/// <summary>
		/// Setup the RadMenu by initial overview and color settings
		/// </summary>
		/// <param name="RM">RadMenu to Setup.</param> 
		/// <param name="thePage">Page the Menu is located on.</param>
		public static void Setup(RadMenu RM, Page thePage)
		{
			//Setup some settings for the menu
			RM.EnableScreenBoundaryDetection = true;
			RM.ExpandDelay = 0;
			RM.CollapseDelay = 200;
			foreach (RadMenuItem RMI in RM.Items)
				RMI.GroupSettings.OffsetY = -1;
			RM.ExpandAnimation.Type = AnimationType.None;
			RM.CollapseAnimation.Type = AnimationType.None;

			//Set the skin
			RM.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
			RM.Skin = "Menu";

			//Do all the menu translating
			TranslateMenu(RM.Items, thePage);
		}

		/// <summary>
		/// Recursively runs through a collection of menu items translating each 
		/// </summary>
		/// <param name="RMIC">Collection to translate</param>
		/// <param name="thePage">What page is this for?</param>
		public static void TranslateMenu(RadMenuItemCollection RMIC, Page thePage)
		{
			foreach (RadMenuItem RMI in RMIC)
			{
				//if the text has something for translation
				if (RMI.Text != null && RMI.Text.Length > 1)
				{
					//Global Resource Language lookup
					if (RMI.Text[0] == '@')
						RMI.Text = ResourceManager.GetGlobalResourceString(RMI.Text);

					//Page Language Lookup
					else if (RMI.Text[0] == '$' && thePage != null)
						RMI.Text = PageString(thePage, RMI.Text.Substring(1));

					//Code Lookup
					else if (RMI.Text[0] == '#')
						RMI.Text = ResourceManager.GetGlobalResourceString(RMI.Text.Substring(1));
				}

				if (RMI.ImageUrl != null && RMI.ImageUrl.Length > 1)
				{
					if (RMI.ImageUrl[0] == '~')
						RMI.ImageUrl = WebPath.VirtualAppPathNS + RMI.ImageUrl.Substring(1);
					else if (RMI.ImageUrl[0] == '#')
						RMI.ImageUrl = WebPath.VirtualSkinPath + thePage.Theme + "/Images" + RMI.ImageUrl.Substring(1);
				}

				//Perform any necissary client side url fixes
				if (RMI.NavigateUrl != null && RMI.NavigateUrl.Length > 0)
					RMI.NavigateUrl = WebPath.VirtualAppPath + RMI.NavigateUrl;


				string clientside = RMI.Attributes["ClientSideCommand"];
				if (clientside != null)
					RMI.NavigateUrl = "javascript:" + clientside;

				//Check for sub menu items and recursivley add them for translating
				if (RMI.Items.Count > 0)
					TranslateMenu(RMI.Items, thePage);
			}
		}

		#endregion

		#region RadEditor Functions

		public static void Setup(RadEditor editor, Page thePage, System.Web.HttpBrowserCapabilities httpBrowserCapabilities)
		{
			//FireFox has problems with the context menu
			if (httpBrowserCapabilities.Browser == "Firefox")
				editor.EnableContextMenus = false;

			editor.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
			editor.ToolsFile = "~/RadControls/Editor/EvbeDex_ToolsFile.xml";
			editor.Skin = "Editor";
			editor.Toolbars["MainToolbar"].Tools["SpellCheck"].CommandName = "AjaxSpellCheck";
			editor.EnableDocking = false;
			editor.EnableClientSerialize = false;
			editor.RadSpell.Skin = "Spell";
			editor.ShowSubmitCancelButtons = false;

			//Netscape breaks on server side rendering
			if (httpBrowserCapabilities.Browser == "Netscape")
				editor.EnableServerSideRendering = false;
		}

		/// <summary>
		/// creates a behavior command
		/// </summary>
		/// <param name="name"></param>
		/// <param name="code"></param>
		/// <returns></returns>
		private static string CreateRadCommand(string name, string code)
		{
			return string.Format("RadEditorCommandList[\"{0}\"] = function(commandName, editor, oTool) {{ {1} }}", name, code);
		}

		/// <summary>
		/// Determine if this is a browser we can't support with the rich checking
		/// </summary>
		/// <returns></returns>
		public static bool EditorDownlevel(HttpBrowserCapabilities httpBrowserCapabilities)
		{

			if (httpBrowserCapabilities.Browser.EqualsInvariant("opera") && httpBrowserCapabilities.MajorVersion < 9)
				return true;

			//Apple Safari 1.x is still a problem: Breaks on edit field checker
			if (httpBrowserCapabilities.Browser.ContainsInvariant("safari") && httpBrowserCapabilities.MajorVersion < 2)
				return true;

			if (httpBrowserCapabilities.Browser.ContainsInvariant("safari") && HttpContext.Current.Request.UserAgent.ContainsInvariant("iphone"))
				return true;

			return false;
		}

		#endregion

		#region RadPanelbar Functions

		/// <summary>
		/// Setup the RadPanelbar by initial overview and color settings
		/// </summary>
		/// <param name="PB">Panel to Setup.</param>
		/// <param name="thePage">Page the Panelbar is located on.</param>
		public static void Setup(RadPanelbar PB, Page thePage)
		{
			//Set the skin
			PB.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
			PB.Skin = "Panelbar";

			//Do all the panel translating
			TranslatePanel(PB.Items);
		}

		/// <summary>
		/// Setup the RadPanelbar by initial overview and color settings
		/// </summary>
		/// <param name="PB">Panel to Setup.</param>
		/// <param name="thePage">Master page the Panelbar is located on.</param>
		public static void Setup(RadPanelbar PB, MasterPage thePage)
		{
			//Set the skin
			PB.SkinsPath = WebPath.VirtualSkinPath + thePage.Page.Theme + "/Controls/";
			PB.Skin = "Panelbar";

			//Do all the panel translating
			TranslatePanel(PB.Items);
		}

		public static Control AddPanelTemplate(RadPanelbar PB, Page page, string templatePath, string title, string ID, string pageUrl)
		{
			Control c = page.LoadControl(templatePath);
			if (c is SmarterPanelItem)
				((SmarterPanelItem)c).SetPageURL(pageUrl);

			Telerik.WebControls.RadPanelItem RPI = new Telerik.WebControls.RadPanelItem(); //The panel
			Telerik.WebControls.RadPanelItem RPII = new Telerik.WebControls.RadPanelItem(); //The action
			PB.Items.Add(RPI);
			RPI.Items.Add(RPII);

			RPI.Text = title;
			RPI.Expanded = true;
			RPI.Selected = true;
			RPI.Value = ID;
			RPII.Value = ID;

			RPII.Controls.Add(c);

			return c;

		}

		/// <summary>
		/// Search through a collection of panels to translate strings
		/// </summary>
		/// <param name="PIs">Collection of panel items to search thorugh</param>
		private static void TranslatePanel(RadPanelItemCollection PIs)
		{
			foreach (RadPanelItem PI in PIs)
			{
				//if the text has something for translation
				if (PI.Text != null && PI.Text.Length > 1)
				{
					//Global Resource Language lookup
					if (PI.Text[0] == '@')
						PI.Text = ResourceManager.GetGlobalResourceString(PI.Text);

					//Code Lookup
					else if (PI.Text[0] == '#')
						PI.Text = ResourceManager.GetGlobalResourceString(PI.Text.Substring(1));
				}

				//Check for sub panels and recursivley add them for translating
				if (PI.Items.Count > 0)
					TranslatePanel(PI.Items);
			}
		}

		#endregion

		#region RadTreeView Functions

		/// <summary>
		/// Setup the RadTreeView by initial overview and color settings
		/// </summary>
		/// <param name="RadTV">RadTreeView to Setup.</param> 
		/// <param name="thePage">Page the Tree is located on.</param>
		public static void Setup(RadTreeView RadTV, Page thePage)
		{
			RadTV.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
			RadTV.Skin = "Treeview";
			RadTV.ExpandDelay = 0;

			//TreeView images base dir
			RadTV.ImagesBaseDir = WebPath.VirtualSkinPath + thePage.Theme + "/Images/16x16/";

			//Do all the tree translating
			TranslateTree(RadTV.Nodes, thePage);
		}

		/// <summary>
		/// Elabrate clientside URL pollution
		/// </summary>
		/// <param name="items"></param>
		public static void SetupURLsForFrame(RadTreeNodeCollection items)
		{
			string rcmd;
			foreach (RadTreeNode node in items)
			{
				if (!string.IsNullOrEmpty(node.NavigateUrl))
				{
					if (!string.IsNullOrEmpty(node.Attributes["ClientSideCommand"]))
					{
						rcmd = node.Attributes["ClientSideCommand"].Replace("%VPath%" , WebPath.VirtualAppPathNS);

						node.NavigateUrl = "javascript:" + rcmd; ;
					}
					else if (string.IsNullOrEmpty(node.Target))
						node.NavigateUrl = "javascript:UpdateFrame('" + MakeUrlSafe(node.NavigateUrl.Replace("%VPath%", WebPath.VirtualAppPathNS)) + "');";
					else
						node.NavigateUrl = node.NavigateUrl.Replace("%VPath%" , WebPath.VirtualAppPathNS);
				}
				else if (node.Nodes.Count > 0 && string.IsNullOrEmpty(node.NavigateUrl))
				{
					node.Attributes["Unsel"] = "true";
				}

				if (node.Nodes.Count > 0)
					SetupURLsForFrame(node.Nodes);
			}
		}

		/// <summary>
		/// Recursivley setups a tree collection by translating the names and urls
		/// </summary>
		/// <param name="RTNC">Collection to translate</param>
		/// <param name="thePage">Page the tree collection is located on</param>
		public static void TranslateTree(RadTreeNodeCollection RTNC, Page thePage)
		{
			foreach (RadTreeNode node in RTNC)
			{
				//if the text has something for translation
				if (node.Text != null && node.Text.Length > 1)
				{
					//Global Resource Language lookup
					if (node.Text[0] == '@')
						node.Text = ResourceManager.GetGlobalResourceString(node.Text);

					//Page Language Lookup
					else if (node.Text[0] == '$' && thePage != null)
						node.Text = PageString(thePage, node.Text.Substring(1));

					//Code Lookup
					else if (node.Text[0] == '#')
						node.Text = ResourceManager.GetGlobalResourceString(node.Text.Substring(1));
				}

				string clientside = node.Attributes["ClientSideCommand"];
				if (clientside != null)
				{
					node.NavigateUrl = "javascript:" + clientside.Replace("%VPath%" , WebPath.VirtualAppPathNS);
					node.Attributes["ClientSideCommand"] = clientside.Replace("%VPath%" , WebPath.VirtualAppPathNS);
				}

				//Check for sub menu items and recursivley add them for translating
				if (node.Nodes.Count > 0)
					TranslateTree(node.Nodes, thePage);
			}
		}

		/// <summary>
		/// Performs toggle operation
		/// </summary>
		/// <param name="RadTV"></param> 
		/// <param name="session"></param> 
		/// <param name="UID"></param>
		public static void PerformTreeToggle(RadTreeView RadTV, HttpSessionState session, string UID)
		{
			Dictionary<string, bool> TTMode = session["TreeToggleState"] as Dictionary<string, bool>;
			if (TTMode == null)
			{
				TTMode = new Dictionary<string, bool>();
				session["TreeToggleState"] = TTMode;
			}
			RecursiveTreeToggle(RadTV.Nodes, TTMode, UID);
		}

		/// <summary>
		/// What is an unsafe text character for our tree toggles
		/// </summary>
		/// <param name="input">input string</param>
		/// <returns>cleaned string</returns>
		public static string TreeToggleSafeify(string input)
		{
			StringBuilder ts = new StringBuilder(input.Length);
			foreach (char c in input)
			{
				switch (c)
				{
					case '/':
					case '\\':
					case ';':
					case '\'':
					case '\"':
					case '*':
					case ' ':
						continue;
				}
				ts.Append(c);
			}

			return ts.ToString();
		}

		/// <summary>
		/// Recursivley go through the items and mark any saved nodes
		/// </summary>
		/// <param name="col">Collection to crawl through</param>
		/// <param name="TreeToggleHash">Toggle hash we are using</param>
		private static void RecursiveTreeToggle(RadTreeNodeCollection col, Dictionary<string, bool> TreeToggleHash, string UID)
		{
			string msg;
			string toggleKey;
			foreach (RadTreeNode child in col)
			{
				msg = child.Value;
				if (string.IsNullOrEmpty(msg))
					msg = child.Text;

				toggleKey = UID + TreeToggleSafeify(msg);

				//Since Tree Nodes send neither values nor omit values even if there is nothing, use server side
				if (TreeToggleHash.ContainsKey(toggleKey))
				{
					child.Expanded = TreeToggleHash[toggleKey];
					if (child.Expanded && child.ExpandMode == ExpandMode.ServerSideCallBack)
						child.ExpandMode = ExpandMode.ClientSide;
				}

				if (!child.Expanded && child.ExpandMode == ExpandMode.ServerSideCallBack)
					child.Nodes.Clear();

				child.Attributes["TTUID"] = toggleKey;
				if (child.Nodes.Count > 0)
					RecursiveTreeToggle(child.Nodes, TreeToggleHash, toggleKey);
			}
		}

		#endregion

		#region RadSplitter Functions

		/// <summary>
		/// Setup the RadSplitter by initial overview and color settings
		/// </summary>
		/// <param name="splitter">RadSplitter to Setup.</param>
		/// <param name="thePage">Page the Splitter is located on.</param>
		public static void Setup(RadSplitter splitter, Page thePage)
		{
			//Set the skin
			splitter.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
			splitter.Skin = "Splitter";
		}

		/// <summary>
		/// Retrieves cookie values for a window 
		/// </summary>
		/// <param name="RP">RadPane</param>
		/// <param name="Name">Name of the "Window"</param>
		/// <param name="Request">Request Object</param>
		/// <param name="rightSide">True if the PANE is on the RIGHT .. FALSE if its on the BOTTOM</param>
		public static void ReadCookiedValuesSplit(RadPane RP, string Name, HttpRequest Request, bool rightSide)
		{
			if (rightSide)
			{
				string csr = CookieParser.GetCookieHashValue(Request, Name + "Size");
				if (!string.IsNullOrEmpty(csr))
				{
					int rs = 200;
					if (int.TryParse(csr, out rs))
					{
						RP.Width = Unit.Pixel(rs);
					}
				}
			}
			else
			{
				string csr = CookieParser.GetCookieHashValue(Request, Name + "Height");
				if (!string.IsNullOrEmpty(csr))
				{
					int rs = 200;
					if (int.TryParse(csr, out rs))
					{
						RP.Height = Unit.Pixel(rs);
					}
				}
			}
		}

		/// <summary>
		/// Retrieves cookie values for a window 
		/// </summary>
		/// <param name="RP">RadPane</param>
		/// <param name="Name">Name of the "Window"</param>
		/// <param name="Request">Request Object</param>
		public static void ReadCookiedValues(RadPane RP, string Name, HttpRequest Request)
		{
			string csr = CookieParser.GetCookieHashValue(Request, Name + "Size");
			if (!string.IsNullOrEmpty(csr))
			{
				int rs = 200;
				if (int.TryParse(csr, out rs))
				{
					RP.Width = Unit.Pixel(rs);
				}
			}
			csr = CookieParser.GetCookieHashValue(Request, Name + "Height");
			if (!string.IsNullOrEmpty(csr))
			{
				int rs = 200;
				if (int.TryParse(csr, out rs))
				{
					RP.Height = Unit.Pixel(rs);
				}
			}
		}

		#endregion

		#region RadTabStrip Functions

		/// <summary>
		/// Setup the RadTabStrip by initial overview and color settings
		/// </summary>
		/// <param name="RTS">RadTabStrip to Setup.</param>
		/// <param name="MP1">MultiPage Object the tab strip works with.</param>
		/// <param name="thePage">Page the Tab Strip is located on.</param>
		public static void Setup(RadTabStrip RTS, RadMultiPage MP1, Page thePage)
		{
			//Set the skin
			RTS.Skin = "TabStrip";
			RTS.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";

			//Bind it to the Multi Page
			if (!thePage.IsPostBack)
				RTS.SelectedIndex = 0;

			if (MP1 != null)
			{
				if (!thePage.IsPostBack)
					MP1.SelectedIndex = 0;
				RTS.MultiPageID = MP1.UniqueID;
			}

			foreach (Tab T in RTS.Tabs)
			{
				//if the text has something for translation
				if (T.Text != null && T.Text.Length > 1)
				{
					//Global Resource Language lookup
					if (T.Text[0] == '@')
						T.Text = ResourceManager.GetGlobalResourceString(T.Text);

					//Page Language Lookup
					else if (T.Text[0] == '$')
						T.Text = PageString(thePage, T.Text.Substring(1));

					//Code Lookup
					else if (T.Text[0] == '#')
						T.Text = ResourceManager.GetGlobalResourceString(T.Text.Substring(1));
				}

			}
		}

		#endregion

		#region RadSpellCheck Functions

		/// <summary>
		/// Setup the RadSpell by initial overview and color settings
		/// </summary>
		/// <param name="RS">RadSpell to Setup.</param>
		/// <param name="thePage">Page the Spell Control is located on.</param>
		public static void Setup(RadSpell RS, Page thePage)
		{
			//Set the skin
			RS.Skin = "Spell";
			RS.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
			RS.DictionaryPath = "~/App_Data/Dictionaries/";
		}

		#endregion

		#region RadWindow Functions

		/// <summary>
		/// Setup the RadWindowManager by initial overview and color settings
		/// </summary>
		/// <param name="window">RadWindowManager to Setup.</param>
		/// <param name="thePage">Page the Window is located on.</param>
		public static void Setup(RadWindowManager window, Page thePage)
		{
			//Set the skin
			window.Skin = "Window";
			window.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";

			foreach (RadWindow RW in window.Windows)
			{
				RW.Behavior = RadWindowBehaviorFlags.Close | RadWindowBehaviorFlags.Move;
				RW.ShowContentDuringLoad = true;
				RW.VisibleStatusbar = false;
			}
		}

		#endregion

		#region RadProgressArea Functions

		/// <summary>
		/// Setup the RadProgressArea by initial overview and color settings
		/// </summary>
		/// <param name="RPA">RadProgressArea to Setup.</param>
		public static void Setup(RadProgressArea RPA, Page thePage)
		{
			//Set the skin
			RPA.Skin = "Upload";
			RPA.DisplayCancelButton = false;
			RPA.ProgressIndicators = ProgressIndicators.TotalProgressBar | ProgressIndicators.CurrentFileName | ProgressIndicators.TimeEstimated | ProgressIndicators.TransferSpeed;
			RPA.SkinsPath = WebPath.VirtualSkinPath + thePage.Theme + "/Controls/";
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Gets the String from the Page's Global Resource File
		/// </summary>
		/// <param name="page"></param>
		/// <param name="ID"></param>
		/// <returns></returns>
		static private string PageString(Page page, string ID)
		{
			string ns = BaseNamespace;
			string pageBase = page.GetType().BaseType.ToString();
			if (pageBase.StartsWith(ns))
				pageBase = pageBase.Substring(ns.Length);
			return ResourceManager.GetGlobalResourceString(string.Format("{0}_{1}", pageBase, ID), string.Format("{0}_", pageBase));
		}

		static public int FindAndExpandCurrentNode(RadTreeNodeCollection nodes, string url, out RadTreeNode rtn)
		{
			RadTreeNode bestGuess = null;
			UrlComparer uc = new UrlComparer(url);
			int bestScore = 0;
			int score;
			foreach (RadTreeNode node in nodes)
			{
				score = uc.Compare(node.NavigateUrl);
				if (score > bestScore)
				{
					bestScore = score;
					bestGuess = node;
				}
				if (node.Nodes.Count > 0)
					RecursiveFindAndExpandCurrentNode(node.Nodes, uc, ref bestScore, ref bestGuess);
			}

			if (bestScore > 20)
				Expand(bestGuess, bestGuess.Parent);

			rtn = bestGuess;
			return bestScore;
		}
		static private void RecursiveFindAndExpandCurrentNode(RadTreeNodeCollection nodes, UrlComparer uc, ref int bestScore, ref RadTreeNode bestGuess)
		{
			int score;
			foreach (RadTreeNode node in nodes)
			{
				score = uc.Compare(node.NavigateUrl);
				if (score > bestScore)
				{
					bestScore = score;
					bestGuess = node;
				}
				if (node.Nodes.Count > 0)
					RecursiveFindAndExpandCurrentNode(node.Nodes, uc, ref bestScore, ref bestGuess);
			}
		}
		static public void Expand(RadTreeNode node, RadTreeNode parent)
		{
			for (RadTreeNode p = parent; p != null; p = p.Parent)
			{
				p.Expanded = true;
				p.ExpandMode = ExpandMode.ClientSide;
			}
			node.Selected = true;
		}

		/// <summary>
		/// This take a passed string and makes it safe for use inside a client side url call
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		static private string MakeUrlSafe(string url)
		{
			return HttpUtility.UrlEncode(TextHelper.EscapeString(url));
		}

		#endregion Utilities
	}

	#region Html Filtering

	/// <summary>
	/// HTML Filtering class
	/// Protects the Website from injection attacks when using data submitted by the user
	/// </summary>
	public sealed class HtmlFilter
	{
		// Remove Cross Site Scripting (XSS) attack through scripting commands
		// Script blocking always filtered (level no 1)

		// Expression to filter out IFRAME blocks
		static private Regex rxStyleBlock = new Regex("<IFRAME[^>]*>[\\s\\S]*?</IFRAME[^>]*>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		// Expression to filter out sample <script>Code_here;</script>
		static private Regex expScript1 = new Regex("<script([^<])*<([ ])*/([ ])*script([ ])*>", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Expression to filter out sample <script language='blah' />
		static private Regex expScript2 = new Regex("<script([^<])*/([ ])*>", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Expression to filter out sample <script language='blah'>
		static private Regex expScript3 = new Regex("<script([^<])*>", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Event handlers filtering (level no 2)

		// Expression to catch any argument like CLASS="vlink" onclick=document.location.href="javascript:alert(document.cookie);"
		// Removes onMouseover="JavaScript code here", onclick="code here", onload="code here", etc
		static private Regex expEventHandler1 = new Regex("(<([^>])*)(?:\\s|(?<=[\"'/]))on([^ |^=)*([ |=])*=([ |=])*([^ |^>])*(([^>])*>)", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Protocol filtering (level no 4, because 'javascript:' is only dangerous when used in urls (HREF property))

		// Expression to filter out sample  HREF ="javascript: code_here"
		static private Regex expURL1 = new Regex("(<([^>])*)([ |=])*=([ |=])*([^ |^>])*javascript:([^ |^>])*(([^>])*>)", RegexOptions.Singleline | RegexOptions.IgnoreCase | RegexOptions.Multiline);

		// Behavior filtering (level no 8, because tag 'PUBLIC:' and property 'BEHAVIOR:' included in tags is needed to work with VBScript and script libraries in IE).

		// Expression to filter out sample  <PUBLIC:COMPONENT lightweight="true" id=clientCaps>
		static private Regex expBehaviour1 = new Regex("<PUBLIC([ ])*:([^<])*<([ ])*/PUBLIC([ ])*>", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Expression to filter out sample  <PUBLIC:COMPONENT lightweight="true" id=clientCaps/>
		static private Regex expBehaviour2 = new Regex("<PUBLIC([ ])*:([^<])*/([ ])*>", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Expression to filter out sample  <PUBLIC:COMPONENT lightweight="true" id=clientCaps>
		static private Regex expBehaviour3 = new Regex("<PUBLIC([ ])*:([^<])*>", RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);

		//Private constructor prevents instantiation
		private HtmlFilter()
		{ }


		// Function filter
		// Helper function : applies the supplied filter level.
		//
		// Level 1 = FILTER_SCRIPT_BLOCKS
		// Level 2 = FLITER_EVENT_HANDLERS
		// Level 3 = FILTER_EVENT_HANDLERS + FILTER_SCRIPT_BLOCKS
		// Level 4 = FILTER_PROTOCOL
		// Level 5 = FILTER_PROTOCOL + FILTER_SCRIPT_BLOCKS
		// Level 6 = FILTER_PROTOCOL + FILTER_EVENT_HANDLERS
		// Level 7 = FILTER_PROTOCOL + FILTER_EVENT_HANDLERS + FILTER_SCRIPT_BLOCKS
		// Level 8 = FILTER_BEHAVIOUR
		// Level 9 = FILTER_BEHAVIOUR + FILTER_SCRIPT_BLOCKS
		// Level 10 = FILTER_BEHAVIOUR + FILTER_EVENT_HANDLERS
		// Level 11 = FILTER_BEHAVIOUR + FILTER_EVENT_HANDLERS + FILTER_SCRIPT_BLOCKS
		// Level 12 = FILTER_BEHAVIOUR + FILTER_PROTOCOL
		// Level 13 = FILTER_BEHAVIOUR + FILTER_PROTOCOL + FILTER_SCRIPT_BLOCKS;
		// Level 14 = FILTER_BEHAVIOUR + FILTER_PROTOCOL + FILTER_EVENT_HANDLERS;
		// Level 15 = FILTER_SCRIPT_BLOCKS + FILTER_EVENT_HANDLERS + FILTER_PROTOCOL + FILTER_BEHAVIOUR
		// Level 16 = Level 15 + FILTER_IFRAMES
		//
		// Any other level returns the text unchanged
		//
		static public string filter(string text, int level)
		{
			switch (level)
			{
				case 1:
					return filterScriptBlocks(text);
				case 2:
					return filterEventHandlers(text);
				case 3:
					return filter(filter(text, 2), 1);
				case 4:
					return filterURLs(text);
				case 5:
					return filter(filter(text, 4), 1);
				case 6:
					return filter(filter(text, 4), 2);
				case 7:
					return filter(filter(text, 6), 1);
				case 8:
					return filterBehaviours(text);
				case 9:
					return filter(filter(text, 8), 1);
				case 10:
					return filter(filter(text, 8), 2);
				case 11:
					return filter(filter(text, 10), 1);
				case 12:
					return filter(filter(text, 8), 4);
				case 13:
					return filter(filter(text, 12), 1);
				case 14:
					return filter(filter(text, 12), 2);
				case 15:
					return filterScriptBlocks(filterEventHandlers(filterURLs(filterBehaviours(text))));
				case 16:
					return filterIFrames(filterScriptBlocks(filterEventHandlers(filterURLs(filterBehaviours(text)))));
				default:
					return text;
			}
		}

		//Function filterIFrames
		// Excludes all IFRAME statements
		static public string filterIFrames(string text)
		{
			//Until no more iframe block is found
			while (rxStyleBlock.IsMatch(text))
				//Replace iframe block by a notice
				text = rxStyleBlock.Replace(text, "[IFRAME tag removed]");

			//Return filtered text
			return text;
		}


		// Function filterScriptBlocks
		// Excludes all script blocks
		//
		// Levels 1, 3, 5, 7, 9, 11, 13, 15, 16
		//
		static public string filterScriptBlocks(string text)
		{
			//Until no more script block is found
			while (expScript1.IsMatch(text))
				//Replace script block by a blank string
				text = expScript1.Replace(text, "");

			//Until no more script block is found
			while (expScript2.IsMatch(text))
				//Replace script block by a blank string
				text = expScript2.Replace(text, "");

			//Until no more script block is found
			while (expScript3.IsMatch(text))
				//Replace script block by a blank string
				text = expScript3.Replace(text, "");

			//Return filtered text
			return text;

		} // Function filterScriptBlocks


		// Function filterEventHandlers
		// Excludes all event handlers
		//
		// Levels 2, 3, 6, 7, 10, 11, 14, 15, 16
		//
		static public string filterEventHandlers(string text)
		{
			//Until no more match is found
			while (expEventHandler1.IsMatch(text))
				//Replace these items by the surrounding tag parts
				text = expEventHandler1.Replace(text, "$1$6");

			//Return filtered text
			return text;

		} // Function filterEventHandlers


		// Function filterURLs
		// Excludes all javascript: urls
		//
		// Levels 4, 5, 6, 7, 12, 13, 14, 15, 16
		//
		static public string filterURLs(string text)
		{
			//Until no more match is found
			while (expURL1.IsMatch(text))
				//Replace these items by the surrounding tag parts
				text = expURL1.Replace(text, "$1$7");

			//Return filtered text
			return text;

		} // Function filterURLs


		// Function filterBehaviours
		// Excludes all behaviour blocks
		//
		// Levels 8, 9, 10, 11, 12, 13, 14, 15, 16
		//
		static public string filterBehaviours(string text)
		{
			//Until no more behaviour block found
			while (expBehaviour1.IsMatch(text))
				//Replace these items by a blank string
				text = expBehaviour1.Replace(text, "");

			//Until no more behaviour block found
			while (expBehaviour2.IsMatch(text))
				//Replace these items by a blank string
				text = expBehaviour2.Replace(text, "");

			//Until no more behaviour block found
			while (expBehaviour3.IsMatch(text))
				//Replace these items by a blank string
				text = expBehaviour3.Replace(text, "");

			//Return filtered text
			return text;

		} // Function filterBehaviours

	}// HtmlFilter

	#endregion
}
