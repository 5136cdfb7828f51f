#region Namespaces

using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;

#endregion

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// Contains a panel of tabs that create a user interface that is similar
	/// to firefox or IE7 where each new page you go to gets pushed to its own tab
	/// that can be closed when you are finished with it.  Easily plug in to an
	/// updatePanel and script the OnClientCloseLastTab and OnClientAddTab properties
	/// to close down a window once the last tab is closed, and add/open a window with
	/// a new tab, respectively.
	/// </summary>
	/// <remarks>
	/// The TabControlPanel contains single level tabs that are created by a user and
	/// are meant to link to URLs or other user interfaces that makes sense for the tab
	/// to link to when created.
	///
	/// When building a html page for a tab to link to, you must <b>always include
	/// the TabControlPanel.js javascript file</b> in the head section of the html page.
	/// This javascript file gives you access to the following functions:
	/// 
	/// <ul>
	/// <b>AddTab(url, description)</b> - Adds a tab to the tab control panel and links them through the url and description
	/// that are passed in, url being the URL to link to within the page and the description being the text to
	/// display in the tab.
	/// 
	/// <br><br>
	/// <b>CloseTab(Index)</b> - Closes a tab at a specified index.  The index numbering begins with 0 and ends with
	/// one less than the total number of tabs present.
	/// 
	/// <br><br>
	/// <b>SetTabDescription(description)</b> - Allows the current tab to change its description to one once the page
	/// has already been loaded.  Same behavior as the html <i>title</i> tag but can take effect once the page has loaded.
	///
	/// <br></br>
	///  
	/// The TabControlPanel can be used in one of two ways: ReadOnly or FullControl.
	/// 
	/// <br><br>
	/// <b>ReadOnly</b> mode only has the ability to render the tabs area and buttons outside
	/// of an update panel and then adding a tab through a javascript function call (AddTab function)
	/// or by closing a tab (CloseTab function).
	/// 
	/// <br><br>
	/// <b>FullControl</b> mode gives the developer the ability to render the tabs area and the buttons
	/// outside of an update panel, but it will also do updates inside of the update panel for you when
	/// a tab is added, removed, or changed by the user.  It does this through javascript callbacks to
	/// the UpdatePanel object set to call its Update() function.  <i>The downfall</i> to this mode is that
	/// anytime a user adds a tab or removes a tab, the page will perform a full postback to the server.
	///
	/// <br><br>
	/// The TabControlPanel has 3 built-in event triggers that you can interact with at the javascript level
	/// or through code behind within an updatePanel.  They are OnClientAddTab, OnClientCloseLastTab, and
	/// as well at the server level within an update panel, the OnServerUpdated.
	///
	/// A correct implementation of the control should include something as follows in the *embedded* page's
	/// **head** element:
	/// <code hidelines="---"><![CDATA[---<script type="text/javascript" src="<TABCONTROLPANELS_WEB_PATH>/App_Data/Javascript/TabControlPanel.js"></script>]]></code>
	/// </remarks>
	public class TabControlPanel : WebControl
	{
		#region Properties

		/// <summary>
		/// Gets/sets the RenderType this control will be displayed in.  Default value is 
		/// FullControl.
		/// <seealso cref="RenderType.ReadOnly"/> "<seealso cref="RenderType.FullControl"/>
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(TabControlPanel.RenderType.FullControl)]
		public RenderType RenderMode
		{
			get
			{
				// An unset value defaults to FullControl, which also sends the server postbacks
				// written in Render.
				return (this.ViewState["RenderMode"] == null)? RenderType.FullControl: (RenderType)this.ViewState["RenderMode"];
			}
			set
			{
				this.ViewState["RenderMode"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the RenderStyle this control will be displayed in.  Default value is DropDownList.
		/// <seealso cref="RenderStyle.Tabs"/> "<seealso cref="RenderStyle.DropDownList"/>
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(TabControlPanel.RenderStyle.DropDownList)]
		public RenderStyle RenderMethod
		{
			get
			{
				// The getter falls back to DropDownList, which matches the default declared in
				// the attribute above.
				return (this.ViewState["RenderMethod"] == null)? RenderStyle.DropDownList: (RenderStyle)this.ViewState["RenderMethod"];
			}
			set
			{
				this.ViewState["RenderMethod"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the maximum number of tabs that a user can add in the user interface.
		/// Default is 6
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(6)]
		public int MaxTabs 
		{
			get { return (this.ViewState["MaxTabs"] == null)? 6: (int)this.ViewState["MaxTabs"];	}	  
			set { this.ViewState["MaxTabs"] = value;			}
		}

		/// <summary>
		/// Gets/sets the relative or absolute source URI to a small image that will be 
		/// displayed in each tab panel that will allow a user to delete a tab.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string RemoveImageUrl 
		{
			get { return (string)this.ViewState["RemoveImageUrl"];		}	  
			set { this.ViewState["RemoveImageUrl"] = value;				}
		}

		/// <summary>
		/// Gets/sets a value indicating whether or not to call the javascript OnClientCloseLastTab
		/// function once the user hits the remove (x) image or the "Close tab" button
		/// by means of closing the current tab.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(true)]
		public bool HideLastRemove 
		{
			// The getter gives false when unset, although the attribute declares true.
			get { return (this.ViewState["HideLastRemove"] == null)? false: (bool)this.ViewState["HideLastRemove"];		}	  
			set { this.ViewState["HideLastRemove"] = value;				}
		}

		/// <summary>
		/// Gets/sets a value indicating whether or not this control should 
		/// include the TabControlPanel.js javascript file in its rendered output.
		/// </summary>
		/// <remarks>
		/// Leave this property false in the case that you have an 
		/// updatePanel set up with the correct javascript setup calls needed by
		/// the control.  It is defaulted to false.
		/// </remarks>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool LoadJSFunctions
		{
			get { return (this.ViewState["LoadJSFunctions"] == null)? false: (bool)this.ViewState["LoadJSFunctions"];		}	  
			set { this.ViewState["LoadJSFunctions"] = value;				}
		}

		/// <summary>
		/// Gets/sets the name of the onClientClose you wish to call within the page when
		/// a remove tab button is hit.
		/// </summary>
		/// <example>
		/// <code>
		/// TabInterface.OnClientCloseLastTab = "CloseWindow";
		/// 
		/// <script type="text/javascript">
		///     function CloseWindow()
		///     {
		///         var wnd = RadWindowManager1.GetActiveResponder();
		///         while (wnd != null)
		///         {
		///             var tmp = wnd.get_title();
		///             wnd.Close();
		///             wnd = RadWindowManager1.GetActiveResponder();
		///             if (wnd == null || wnd.get_title() == tmp)
		///                 return;
		///         }
		///     }
		/// </script>
		/// </code>
		/// </example>		
		[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string OnClientCloseLastTab 
		{
			get 
			{ 
				string val = (string)this.ViewState["OnClientCloseLastTab"];
				if (val != null)
				{
					// Semicolons and parentheses are stripped because Render appends "()" itself
					// and also uses the value after "self." to test that the function exists. For
					// example, "CloseWindow();" becomes "CloseWindow".
					val = val.Replace(";", "");
					val = val.Replace(")", "");
					val = val.Replace("(", "");
				}
				else
					val = "OnClientCloseLastTab";
				return val;
			}	  
			set { this.ViewState["OnClientCloseLastTab"] = value; }
		}
		
		/// <summary>
		/// Gets/sets the name of the onClientClose you wish to call within the page when
		/// an add tab button is hit.
		/// </summary>
		/// <example>
		/// <code>
		/// TabInterface.OnClientAddTab = "DisplayNewWindow";
		/// 
		/// <script type="text/javascript">
		///     function DisplayNewWindow()
		///     {
		///         var oWindow = radopen(window.location+"?Displaying="+GetCurrentTabNumber());
		///         oWindow.setSize(800, 800);
		///         oWindow.set_iconUrl(window.location.toString().substring(0, window.location.toString().lastIndexOf("/")) + "/Skins/Default/Images/favicon.ico");
		///     }
		/// </script>
		/// </code>
		/// </example>		
		[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string OnClientAddTab 
		{
			get 
			{ 
				string val = (string)this.ViewState["OnClientAddTab"];
				if (val != null)
				{
					val = val.Replace(";", "");
					val = val.Replace(")", "");
					val = val.Replace("(", "");
				}
				else
					val = "OnClientAddTab";
				return val;
			}	  
			set { this.ViewState["OnClientAddTab"] = value; }
		}
		#endregion

		protected override void OnInit(EventArgs e)
		{
			// Child IDs are derived from this control's ID, and Render writes them into the client
			// script. The control therefore needs an explicit ID before Init.
			WebPageList.ID = this.ID + "_WebPageList";
			WebPageList.Attributes["onChange"] = "ChangeTabDropDown()";

			ClosePageButton.ID = this.ID + "_ClosePageButton";
			ClosePageButton.ImageID = ClosePageButton.ID + "_CloseImage";
			// This is only the theme folder. TabControlButton appends
			// "Images/Misc/CloseBtn_Enabled.gif" to it when rendering.
			ClosePageButton.ImageUrl = WebPath.VirtualAppPath + "App_Themes/" + this.Page.Theme + "/";
			ClosePageButton.Attributes["onClick"] = "RemoveTabDropDown()";

			base.OnInit(e);
		}

		#region Functions

		#region Render

		/// <summary>
		/// Public DropDownList that contains the list of tab panels that a ReadOnly tab (TabControlPanel.ReadOnly)
		/// uses to hold the list of panels.  This should have the list rendering logic implemented within
		/// the custom page, and then sent to this ReadOnly DropDownList by overriding the Render function.
		/// </summary>
		public DropDownList WebPageList = new DropDownList();
		public TabControlButton ClosePageButton = new TabControlButton();

		/// <summary>
		/// Public UpdatePanel used to override this control's default UpdatePanel found in
		/// the full control mode.  Set this object to <see langword="null" /> and setup
		/// your own update panel if you wish to have this control go in that update panel.
		/// </summary>
		public UpdatePanel UpdateItem = new UpdatePanel();

		/// <summary>
		/// When false, the 6px spacer row under the drop-down is hidden, but it is still built.
		/// </summary>
		public bool ShowSpacer = true;
		private string removeImageScript = "";
		/// <summary>
		/// This is the main function that will render this entire control.
		/// For a ReadOnly mode tab, this simply creates the code necessary to render 
		/// the correct names within the StringBuilder object.
		/// 
		/// For a Full control mode tab, this creates a UpdatePanel within the panel
		/// control that will render the edited version
		/// contained within the StringBuilder object and initialize all of the javascript
		/// calls necessary to make the call functions work properly.
		/// </summary>
		/// <param name="writer">The object to write the results of this control to.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			if (RemoveImageUrl != null && RemoveImageUrl != "")
			{
				// The file name is put inside an image tag that is later placed within a
				// double-quoted JavaScript string, so the tag must use single quotes only.
				removeImageScript =	"<img src='" + WebPath.VirtualSkinPath + this.Page.Theme
					+ "/Images/16x16/" + RemoveImageUrl + "' alt='Close Tab' />";
			}
			else
			{
				removeImageScript = "X";
			}
			string styleWidth = "";
			if (Width.Value > 0)
				styleWidth = "width: " + Width.Value + (Width.Type == UnitType.Percentage ? "%;" : "px;");
			string styleHeight = "";
			if (Height.Value > 0)
				styleHeight = "height: " + Height.Value + (Height.Type == UnitType.Percentage ? "%;" : "px;");
			StringBuilder StrBuilder = new StringBuilder();

			if (RenderMethod == RenderStyle.DropDownList)
			{
				HtmlTable innerTable = new HtmlTable();
				innerTable.Attributes["style"] = styleWidth;
				innerTable.Attributes["cellpadding"] = "0";
				innerTable.Attributes["cellspacing"] = "0";

				HtmlTableRow iRow = new HtmlTableRow();
				HtmlTableCell iCell = new HtmlTableCell();

				HtmlTable tbl = new HtmlTable();
				tbl.ID = this.ID;
				tbl.Attributes["class"] = "DDControlPanel";
				tbl.Attributes["style"] = styleWidth;
				tbl.Attributes["cellpadding"] = "0";
				tbl.Attributes["cellspacing"] = "0";

				HtmlTableRow tblRow = new HtmlTableRow();
				HtmlTableCell newNaveCell = new HtmlTableCell();

				// Keep this control from shifting
				if (RenderMode == RenderType.ReadOnly)
					WebPageList.Width = new Unit(100, UnitType.Percentage);

				// Place the web page list in the new ddl div
				newNaveCell.ID = this.ID + "_DDControlNavigator";
				newNaveCell.Attributes["class"] = "DDControlNavigator";
				WebPageList.Attributes["class"] = "DDWebPageList";
				newNaveCell.Controls.Add(WebPageList);

				HtmlTableCell newNaveCell2 = new HtmlTableCell();

				if(RenderMode != RenderType.ReadOnly)
				{
					newNaveCell2.ID = this.ID + "_DDControlNavigator_CloseArea";
					newNaveCell2.Attributes["class"] = "DDControlNavigator_CloseArea";
					ClosePageButton.CssClass = "DDClosePageButton";
					newNaveCell2.Controls.Add(ClosePageButton);
				}
				tblRow.Cells.Add(newNaveCell);
				if (newNaveCell2 != null && RenderMode != RenderType.ReadOnly)
					tblRow.Cells.Add(newNaveCell2);
				tbl.Rows.Add(tblRow);

				HtmlTableRow spacerRow = new HtmlTableRow();
				HtmlTableCell spacerCell = new HtmlTableCell();

				spacerCell.ID = this.ID + "_HeightSpacerCell";
				spacerCell.Attributes["style"] = @"height: 6px; width: 100%;";
				spacerRow.Cells.Add(spacerCell);
				if (!ShowSpacer)
					spacerRow.Visible = false;
				tbl.Rows.Add(spacerRow);

				iCell.Controls.Add(tbl);
				iRow.Cells.Add(iCell);
				innerTable.Rows.Add(iRow);
				// The outer table is written straight to the writer, ahead of the markup collected
				// in StrBuilder below. Each output must therefore stay in this order.
				innerTable.RenderControl(writer);

				// bodyContainerTbl and bodyTblContainer return the same ID, so this table and the
				// inner body table share one id in the drop-down layout.
				StrBuilder.AppendLine("<table id=\"" + bodyContainerTbl + "\" style=\"" +
					styleWidth + styleHeight + "\" cellpadding='0' cellspacing='0'><tr>");
			}
			else
			{
				// Tab layout: a header cell holds the empty NavDiv, and the client script fills it
				// with tabs.
				StrBuilder.AppendLine("<table id=\"" +this.ID+ "\" class=\"TabControlPanel\" style=\"" + styleWidth + styleHeight + "\" cellpadding=\"0\" cellspacing=\"0\"><tr>");
				StrBuilder.AppendLine("<td id=\"" + tabContainer + "\" class=\"TabControlNavigator\" style=\"" + styleWidth + "\">" +
					"<table cellpadding=\"0\" cellspacing=\"0\"><tr>");
				StrBuilder.AppendLine("<td><div id=\"" + navID + "\"></div></td></tr></table></td></tr><tr>");
			}
			StrBuilder.AppendLine("<td id=\"" + bodyContainer + "\" class=\"TabControlBody\" style=\"" + styleWidth + styleHeight + "\">" +
				"<table id=\"" + bodyTblContainer + "\" style=\"width: 100%;height: 100%;\" cellpadding=\"0\" cellspacing=\"0\">" +
				"<tr>");
			StrBuilder.AppendLine("<td style=\"width: 100%;height: 100%;\"><div id=\"" + bodID + "\" class=\"BodyContainer\"></div></td></tr>" +
				"</table></td></tr></table>");

			StrBuilder.AppendLine("<script language=\"javascript\" type=\"text/javascript\">");			
			if (LoadJSFunctions)
			{
				// Some javascript files that are needed to make the control work for when using it
				// as a read only tab and for the full control.
				StreamReader sr = new StreamReader(WebPath.PhysicalAppPath + "App_Data/Javascript/TabControlPanel.js");
				try
				{
					while(sr.Peek() >= 0)
					{
						StrBuilder.AppendLine(sr.ReadLine());
					}
					sr.Close();
					sr.Dispose();
				}
				finally
				{
					if (sr != null)
					{
						sr.Dispose();
					}
				}
			}

			// The booleans are written as quoted "True"/"False" strings, not JavaScript booleans,
			// so client code has to compare them as strings.
			StrBuilder.AppendLine("var IsDropDownRendering = \"" + (RenderMethod == RenderStyle.DropDownList) + "\";");
			// WebPageList uses ClientID, while the close button uses its plain ID. Inside a naming
			// container, only the list's ID is qualified with the container's prefix.
			StrBuilder.AppendLine("var WebPageList = document.getElementById(\"" + WebPageList.ClientID + "\");");
			StrBuilder.AppendLine("var CloseButtonID = \"" + ClosePageButton.ID + "\";");
			StrBuilder.AppendLine("var CloseImageID = \"" + ClosePageButton.ImageID + "\";");
			StrBuilder.AppendLine("var CloseImageUrl = \"" + ClosePageButton.ImageUrl + "\";");
			StrBuilder.AppendLine("var IsReadOnlyMode = \"" + (RenderMode == RenderType.ReadOnly) + "\";");
			StrBuilder.AppendLine("var MaxTabs = " + MaxTabs + ";");
			StrBuilder.AppendLine("var RemoveImageScript = \"" + removeImageScript + "\";");
			StrBuilder.AppendLine("var PanelID = \"" + this.ID + "\";");
			StrBuilder.AppendLine("var HideLastRemove = \"" + HideLastRemove + "\";");
			StrBuilder.AppendLine("var RemoverPrefix = \"" + removerPrefix + "\";");
			StrBuilder.AppendLine("var TabHeaderPrefix = \"" + tabHeaderPrefix + "\";");
			StrBuilder.AppendLine("var TabFramePrefix = \"" + tabFramePrefix + "\";");
			StrBuilder.AppendLine("var NavArea = document.getElementById(\"" + navID + "\");");
			StrBuilder.AppendLine("var BodArea = document.getElementById(\"" + bodID + "\");");
			StrBuilder.AppendLine("var TabPrefix = \"" + navTabPrefix + "\";");
			StrBuilder.AppendLine("var BodPrefix = \"" + bodAreaPrefix + "\";");
			// The handler is called only if a function with that name exists on the window, so an
			// undefined handler is skipped without a script error.
			StrBuilder.AppendLine("function FireOnClientAddTabEvent() { if (self." + OnClientAddTab + " != null) { " + OnClientAddTab + "(); } }");
			StrBuilder.AppendLine("function FireOnClientCloseLastTab() { if (self." + OnClientCloseLastTab + " != null) { " + OnClientCloseLastTab + "(); } }");

			string fireServerCloseTab = "function FireServerCloseTab(tabNum) { ";
			if (UpdateItem != null && (RenderMode == RenderType.FullControl ))
			{
				// Postback arguments are passed as '|'-separated Name=Value pairs, for example
				// "ActionName=ClosedTab|Index=2|AvailableIndex=0". Server code that reads them
				// depends on this format.
				fireServerCloseTab += "__doPostBack(\"" + UpdateItem.ClientID + "\", \"ActionName=ClosedTab|Index=\"+tabNum+\"|AvailableIndex=\"+GetFirstAvailableTab());";
			}
			fireServerCloseTab += " }";
			StrBuilder.AppendLine(fireServerCloseTab);

			string fireServerChangeTab = "function FireServerChangeTab(changedToTab) { ";
			if (UpdateItem != null && (RenderMode == RenderType.FullControl ))
			{
				fireServerChangeTab += "__doPostBack(\"" + UpdateItem.ClientID + "\", \"ActionName=ChangedTab|Index=\"+changedToTab);";
			}
			fireServerChangeTab += " }";
			StrBuilder.AppendLine(fireServerChangeTab);

			string fireServerUpdateTabs = "function FireServerUpdateTabs() { ";
			// Unlike the close and change handlers, the update postback is also sent in ReadOnly
			// mode, whenever UpdateItem is not null.
			if (UpdateItem != null)
			{
				fireServerUpdateTabs += "__doPostBack(\"" + UpdateItem.ClientID + "\", \"ActionName=UpdateTabs|AvailableIndex=\"+GetCurrentTabNumber());";
			}
			fireServerUpdateTabs += " }";
			StrBuilder.AppendLine(fireServerUpdateTabs);

			StrBuilder.AppendLine("</script>");
			writer.Write(StrBuilder.ToString());
		}
		#endregion

		#region Private Functions
		private string navTabPrefix
		{
			get { return this.ID + "_Tab"; }
		}
		private string navID
		{
			get { return this.ID + "_NavDiv"; }
		}
		private string tabContainer
		{
			get { return this.ID + "_TabContainer"; }
		}
		private string bodAreaPrefix
		{
			get { return this.ID + "_Body"; }
		}
		private string bodID
		{
			get { return this.ID + "_BodyDiv"; }
		}
		private string bodyContainerTbl
		{
			get { return this.ID + "_BodyContainerTbl"; }
		}
		private string bodyContainer
		{
			get { return this.ID + "_BodyContainer"; }
		}
		private string bodyTblContainer
		{
			get { return this.ID + "_BodyContainerTbl"; }
		}
		private string removerPrefix
		{
			get { return this.ID + "_Remover"; }
		}
		private string tabHeaderPrefix
		{
			get { return this.ID + "_TabHeader"; }
		}
		private string tabFramePrefix
		{
			get { return this.ID + "_iTab"; }
		}
		#endregion

		#endregion

		public enum RenderType
		{
			ReadOnly = 0,
			FullControl,
		}
		public enum RenderStyle
		{
			Tabs,
			DropDownList,
		}
	}

	public class TabControl : System.Web.UI.WebControls.WebControl 
	{ 
		/// <summary>
		/// Each new instance gets a fresh 32-character hex GUID. Because it is not kept in
		/// ViewState, it changes on every postback.
		/// </summary>
		public string GUID = Guid.NewGuid().ToString("N");
		public string URL = "";
		public string Text = "";

		/// <summary>
		/// Gets/sets the URL and Text of the current tab object and creates
		/// a new GUID to go with the tab.
		/// </summary>
		/// <param name="url"><see cref="System.String"/> that the tab within the updatepanel
		/// will load via the iframe once the remove tab has been selected.</param>
		/// <param name="text"><see cref="System.String"/> that represents what the current
		/// remove tab will appear as in the tab control panel.</param>
		public TabControl(string url, string text)
		{
			URL = url;
			Text = text;
		}
	}

	public class TabControlButton  : System.Web.UI.WebControls.WebControl
	{
		protected override void Render(HtmlTextWriter writer)
		{
			StringBuilder TCButton = new StringBuilder();
			// When there is no CSS class, the class attribute is left out entirely rather than
			// written empty.
			string cssClass = CssClass.Trim() == string.Empty ? "" : " class=\"" + CssClass.Trim() + "\"";
			TCButton.AppendLine("<span id=\"" + this.ID + "_ControlButtonContainer\"" + cssClass + ">");
			TCButton.AppendLine("<a id=\"" + this.ID + "\" class=\"TabControlButtonAnchor\" href=\"javascript:TCButtonClick();\" onClick=\"" + OnClientClickEvent + "\"><span class=\"TabControlButton\">");
			TCButton.AppendLine("<img id=\"" + ImageID + "\" src=\"" + ImageUrl + "Images/Misc/CloseBtn_Enabled.gif\" />");
			TCButton.AppendLine("</span></a></span>");
			writer.Write(TCButton.ToString());
		}
		public string ImageID = "";
		public string ImageUrl = "";
		public string OnClientClickEvent = "";
	}
}
