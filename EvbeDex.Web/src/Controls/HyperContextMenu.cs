/*
 * Builds a client-side context menu for a HyperGrid from a mix of toolbar icons, menu items and
 * whole menus. CreateMenu adds a context RadMenu as a child and turns each visible input into menu
 * items. Each item acts through a ClientSideCommand script, a navigation URL or a __doPostBack
 * call. When any items result, it registers a script function that shows the menu and stores the
 * function's name as the grid's RightClickCallback.
 */
namespace EvbeDex.Web.Controls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using EvbeDex.HyperControls;
    using Telerik.WebControls;
    using EvbeDex.Common;
    using System.Globalization;

    /// <summary>
    /// Provides a right click context menu based on the HyperGrid buttons
    /// </summary>
    public class HyperContextMenu : WebControl, IPostBackEventHandler
    {
        /// <summary>
        /// Initializes the object, setting up viewstate disabling
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Turning view state off here also keeps the menu and items that CreateMenu adds under
            // this control out of view state.
            EnableViewState = false;
            base.OnInit(e);
        }

        /// <summary>
        /// Creats the underlying menu
        /// </summary>
        /// <param name="grid">The grid associated with this menu</param>
        /// <param name="buttons">The buttons to render in context menu form</param>
        public void CreateMenu(HyperGrid grid, RadMenuEventHandler menuhandler, params object[] buttons)
        {
            RadMenu menu = new RadMenu();
            menu.ContextMenuElementID = "none";
            menu.IsContext = true;
            if (menuhandler != null)
                menu.ItemClick += menuhandler;
            // The menu joins the control tree before its ClientID is read further down, so that ID
            // reflects its place under this control.
            Controls.Add(menu);

            foreach (object button in buttons)
            {
                // Hidden inputs produce no menu item.
                if ((button as System.Web.UI.Control).Visible)
                {
                    // Delete and edit icons run the script function named by GetJavascriptCommand,
                    // called with no arguments: a command DeleteRow becomes DeleteRow();.
                    if (button is ButtonBarDeleteIcon)
                    {
                        ButtonBarDeleteIcon bt = (button as ButtonBarDeleteIcon);
                        RadMenuItem item = new RadMenuItem(ResourceManager.GetGlobalResourceString(bt.ResourceIDGlobal));
                        item.Attributes["ClientSideCommand"] = bt.GetJavascriptCommand() + "();";
                        menu.Items.Add(item);
                    }
                    else if (button is ButtonBarEditIcon)
                    {
                        ButtonBarEditIcon bt = (button as ButtonBarEditIcon);
                        RadMenuItem item = new RadMenuItem(ResourceManager.GetGlobalResourceString(bt.ResourceIDGlobal));
                        item.Attributes["ClientSideCommand"] = bt.GetJavascriptCommand() + "();";
                        menu.Items.Add(item);
                    }
                    else if (button is ButtonBarIcon)
                    {
                        ButtonBarIcon bt = (button as ButtonBarIcon);
                        RadMenuItem item = new RadMenuItem(ResourceManager.GetGlobalResourceString(bt.ResourceIDGlobal));
                        // For a plain icon, NavigateURL comes first, then its client script, and
                        // otherwise a postback raised on the icon itself.
                        if (!string.IsNullOrEmpty(bt.NavigateURL))
                        {
                            item.NavigateUrl = bt.NavigateURL;
                        }
                        else if (!string.IsNullOrEmpty(bt.ClientSideScriptOnClick))
                        {
                            item.Attributes["ClientSideCommand"] = bt.ClientSideScriptOnClick;
                        }
                        else
                        {
                            item.Attributes["ClientSideCommand"] = Page.ClientScript.GetPostBackEventReference(bt, "");
                        }

                        menu.Items.Add(item);
                    }
                    else if (button is RadMenuItem)
                    {
                        RadMenuItem bt = (button as RadMenuItem);
                        // A single menu item becomes one top-level entry holding copies of its
                        // direct children; unlike the RadMenu case, deeper levels are not
                        // processed here.
                        RadMenuItem item = new RadMenuItem(bt.Text);
                        foreach (RadMenuItem cmd in bt.Items)
                        {
                            Control control = cmd;
                            
                            // Walks up from the child to the RadMenu that contains it. That menu's
                            // UniqueID becomes the postback target and the child's UniqueID the
                            // argument.
                            while (control != null && !(control is RadMenu))
                                control = control.Parent;
                            
                            RadMenuItem newitem = cmd.Clone();
                            if (cmd.Attributes["ClientSideCommand"] != null)
                            {
                                newitem.Attributes["ClientSideCommand"] = cmd.Attributes["ClientSideCommand"];
                            }
                            else if (cmd.NavigateUrl != "")
                            {
                                // handled by default
                            }
                            else
                            {
                                newitem.Attributes["ClientSideCommand"] = String.Format("__doPostBack('{0}','{1}');", control.UniqueID, cmd.UniqueID);
                            }
                            item.Items.Add(newitem);
                        }
                        menu.Items.Add(item);
                    }
                    else if (button is RadMenu)
                    {
                        RadMenu rm = (button as RadMenu);
                        // A whole menu is merged in: its top items become top items of this menu,
                        // and their sub-items are copied recursively.
                        ExtractMenuItems(rm.Items, menu.Items, rm);
                    }
                }
            }

            RadHelper.Setup(menu, Page);

            // With no items, no script is registered and the grid's RightClickCallback keeps its
            // previous value.
            if (menu.Items.Count > 0)
            {
                string command = "";
                // The function name includes the menu's ClientID so several menus on one page do
                // not collide; the doubled braces are String.Format escapes. The function shows
                // the client menu object named by that ClientID at the event, stops the event from
                // bubbling and returns false.
                command = String.Format(@"
function ShowContextMenu_{0}(evt)
{{
	{0}.Show(evt);
	evt.cancelBubble = true;
	if (evt.stopPropagation)
		evt.stopPropagation();
	return false;
}}", menu.ClientID);
                // The ClientID also serves as the registration key, so the block is emitted once
                // per menu.
                ScriptManager.RegisterClientScriptBlock(Page, GetType(), menu.ClientID, command, true);

                grid.RightClickCallback = "ShowContextMenu_" + menu.ClientID;
            }
        }

        /// <summary>
        /// Copies visible items, skipping any whose Value is NoContext, and recurses so each clone
        /// receives its filtered children. An exception stops only the current level and keeps the
        /// items it already added. A nested call catches its own exceptions, so the caller carries
        /// on with the next item.
        /// </summary>
        private void ExtractMenuItems(RadMenuItemCollection rmic, RadMenuItemCollection menu, RadMenu topmenu)
        {
            try
            {
                foreach (RadMenuItem n in rmic)
                {
                    if (n.Visible && n.Value != "NoContext")
                    {
                        RadMenuItem it = n.Clone();
                        if (n.Items.Count > 0)
                        {
                            ExtractMenuItems(n.Items, it.Items, topmenu);
                            // A submenu with more than 14 items gets a fixed group height of 300
                            // pixels; smaller submenus keep their natural height.
                            if (it.Items.Count > 14)
                                it.GroupSettings.Height = new Unit(300);
                        }

                        if (n.IsSeparator)
                            it.IsSeparator = true;

                        if (n.Attributes["ClientSideCommand"] != null)
                        {
                            it.Attributes["ClientSideCommand"] = n.Attributes["ClientSideCommand"];
                        }
                        else if (n.NavigateUrl != "")
                        {
                            // A javascript: URL, matched case-insensitively, becomes a command:
                            // the 11-character prefix is cut, so javascript:Print() becomes
                            // Print(), and the URL is cleared so the item does not navigate. Other
                            // URLs are kept.
                            if (n.NavigateUrl.StartsWith("javascript:", true, CultureInfo.InvariantCulture))
                            {
                                it.Attributes["ClientSideCommand"] = n.NavigateUrl.Substring(11);
                                it.NavigateUrl = "";
                            }
                        }
                        else
                        {
                            // Items with neither a command nor a URL post back to the top-level
                            // menu, with the item's UniqueID as the argument.
                            it.Attributes["ClientSideCommand"] = String.Format("__doPostBack('{0}','{1}');", topmenu.UniqueID, n.UniqueID);
                        }
                        menu.Add(it);
                    }
                }
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Handles the postback event (not implemented).
        /// </summary>
        /// <param name="eventArgument">string</param>
        public void RaisePostBackEvent(string eventArgument)
        {
        }
    }
}
