/*
 * Renders a clickable icon button, plus a subclass that ties the button to a grid's selected row.
 * ButtonBarIcon.Render looks up the image and text id in the XML button config, reading the
 * app-wide file first and then the current theme's file, with each file cached per theme. The
 * ImageFile and ResourceIDGlobal properties override what config supplies, and Render writes a
 * wrapper whose anchor comes from the virtual GetBeginAnchorTag. Without NavigateURL or client
 * script, that anchor posts back to the control; ASP.NET then calls RaisePostBackEvent, which
 * raises Click. ButtonBarEditIcon replaces the anchor with a call to a script function that it
 * writes after the base markup.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using EvbeDex.Common;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// Control for rendering our Icon Sprites
    /// </summary>
    [DefaultEvent("Click"), DefaultProperty("ResourceIDGlobal"), ToolboxData("<{0}:ButtonBarIcon runat=\"server\" />")]
    public class ButtonBarIcon : WebControl, IPostBackEventHandler
    {
        private static string buttonBarConfigFile = "";
        public static string ButtonBarConfigFile
        {
            get { return ButtonBarIcon.buttonBarConfigFile; }
            set { ButtonBarIcon.buttonBarConfigFile = value; }
        }

        /// <summary>
        /// Prefix removed from the page's base type name when Render derives a ConfigID. It is
        /// static, so one value serves every instance in the application domain.
        /// </summary>
        public static string BaseNamespace = "";

        #region Config

        /// <summary>
        /// One Button element from a config file: its id, the resource id for its text, and its
        /// image file name. Each is taken as written from its attribute and is null when the
        /// attribute is absent.
        /// </summary>
        internal class ButtonBarConfigItem
        {
            public string ID;
            public string TextResourceID;
            public string Image;
        }

        /// <summary>
        /// Prefix of the cache key. The skin name is appended so the app-wide file and each theme's
        /// file get their own cache entry; a null skin and an empty skin give the same key.
        /// </summary>
        private const string configCachekey = "6985562F-8C09-4b76-BC74-3A99416F779F";

        /// <summary>
        /// Returns the parsed config for a theme, or the app-wide file under App_Data when
        /// skinOrNull is null or empty. Outside a request there is no HttpContext, so it returns
        /// null and Render skips that lookup.
        /// </summary>
        internal Dictionary<string, ButtonBarConfigItem> GetConfigFile(string skinOrNull)
        {
            if (HttpContext.Current == null)
                return null;
            Dictionary<string, ButtonBarConfigItem> table = HttpRuntime.Cache[configCachekey + skinOrNull] as Dictionary<string, ButtonBarConfigItem>;
            if (table == null)
            {
                string filename = HttpContext.Current.Server.MapPath("~/App_Data/ButtonBarIcons.xml");
                if (!string.IsNullOrEmpty(skinOrNull))
                    filename = HttpContext.Current.Server.MapPath("~/App_Themes/" + skinOrNull + "/ButtonBarIcons.xml");
                table = LoadButtonBarConfigFile(filename);
                // The file dependency evicts the entry when the XML file changes, so the next call
                // parses it again. An empty parsed table is cached as well.
                HttpRuntime.Cache.Insert(configCachekey + skinOrNull, table, new CacheDependency(filename));
            }
            return table;
        }

        /// <summary>
        /// Builds an id-to-item table keyed by the lowercased id, so lookups ignore case as long as
        /// callers lowercase too. A missing file yields an empty table, and duplicate ids keep the
        /// last element. A Button element with no id attribute throws on ToLowerInvariant and is
        /// skipped by the inner catch. A malformed document ends the read at the error but keeps
        /// the items read so far.
        /// </summary>
        internal Dictionary<string, ButtonBarConfigItem> LoadButtonBarConfigFile(string filename)
        {
            Dictionary<string, ButtonBarConfigItem> table = new Dictionary<string, ButtonBarConfigItem>();
            try
            {
                if (File.Exists(filename) == false)
                    return table;
                using (XmlTextReader reader = new XmlTextReader(filename))
                {
                    while (reader.Read())
                    {
                        // Only start tags are taken, and attributes are read while the reader sits
                        // on the element. For example, <Button id="Mail_New" text="New"
                        // image="new.png"/> is stored under "mail_new".
                        if (reader.Name == "Button" && reader.NodeType == XmlNodeType.Element)
                        {
                            try
                            {
                                ButtonBarConfigItem bbci = new ButtonBarConfigItem();
                                bbci.ID = reader["id"];
                                bbci.TextResourceID = reader["text"];
                                bbci.Image = reader["image"];
                                table[bbci.ID.ToLowerInvariant()] = bbci;
                            }
                            catch { }
                        }
                    }
                    reader.Close();
                }
            }
            catch { }
            return table;
        }

        #endregion

        /// <summary>
        /// When true, Render also writes a global ToggleSearchClear script function that posts back
        /// through this control.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public bool RegisterForToggleSearch
        {
            get
            {
                // A missing or non-bool ViewState entry reads as false.
                object val = ViewState["RegisterForToggleSearch"];
                return (val is bool) && ((bool)val);
            }
            set { ViewState["RegisterForToggleSearch"] = value; }
        }

        /// <summary>
        /// Script text placed before the postback call in the generated onclick and
        /// ToggleSearchClear handlers. VDropDownList also places it before the postback in its
        /// Enter-key handler.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string JavascriptBeforePostback
        {
            get { return (string)ViewState["JavascriptBeforePostback"]; }
            set { ViewState["JavascriptBeforePostback"] = value; }
        }

        /// <summary>
        /// Resource id of the button text, looked up with ResourceManager.GetGlobalResourceString
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string ResourceIDGlobal
        {
            get { return (string)ViewState["ResourceIDGlobal"]; }
            set { ViewState["ResourceIDGlobal"] = value; }
        }

        /// <summary>
        /// Shown only when neither config nor ResourceIDGlobal supplies a text resource id.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string Text
        {
            get { return (string)ViewState["Text"]; }
            set { ViewState["Text"] = value; }
        }

        /// <summary>
        /// Key into the config tables, compared lowercased. Render fills it in from the page type
        /// and control ID when it is empty, and because it lives in ViewState the derived value
        /// persists across postbacks.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string ConfigID
        {
            get { return (string)ViewState["ConfigID"]; }
            set { ViewState["ConfigID"] = value; }
        }

        /// <summary>
        /// When set, overrides any image from config. It is a file name under the theme's
        /// Images/Icons/ButtonBar folder.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string ImageFile
        {
            get { return (string)ViewState["ImageFile"]; }
            set { ViewState["ImageFile"] = value; }
        }

        /// <summary>
        /// Becomes the anchor's target attribute. The value "_parent" also switches the click
        /// script to parent.location.href.
        /// </summary>
        [Bindable(true)]
        [Category("Behavior")]
        [DefaultValue("")]
        public string NavigateTarget
        {
            get { return (string)ViewState["NavigateTarget"]; }
            set { ViewState["NavigateTarget"] = value; }
        }

        /// <summary>
        /// When set, takes precedence over ClientSideScriptOnClick and the postback in
        /// GetBeginAnchorTag.
        /// </summary>
        [Bindable(true)]
        [Category("Behavior")]
        [DefaultValue("")]
        public string NavigateURL
        {
            get { return (string)ViewState["NavigateURL"]; }
            set { ViewState["NavigateURL"] = value; }
        }

        /// <summary>
        /// example input:
        ///    window.location.href='statconfig.aspx'
        ///    window.location.href='mailmanage.aspx?mailbox=' + uniqueid
        /// </summary>
        [Bindable(true)]
        [Category("Behavior")]
        [DefaultValue("")]
        public string ClientSideScriptOnClick
        {
            get
            {
                return (string)ViewState["ClientSideScriptOnClick"];
            }
            set { ViewState["ClientSideScriptOnClick"] = value; }
        }


        protected override void Render(HtmlTextWriter output)
        {
            // If we're inside Visual Studio render a placeholder
            if (this.Site != null && this.Site.DesignMode)
            {
                string rid = ResourceIDGlobal;
                // The design-mode label drops a leading "buttonbar_" only when text follows it, so
                // the placeholder never shows an empty label.
                if (rid.StartsWithInvariant("buttonbar_") && rid.Length > "buttonbar_".Length)
                    rid = rid.Substring("buttonbar_".Length);
                output.Write("<div style='border: dotted 1px gray; background-color: silver; margin: 2px; padding: 2px;'>[" + this.ID + "]<br/>" + rid + "</div>");
                return;
            }

            string imageFile = "";
            string resourceIDGlobal = "";

            // Derives the config id from the page's base type minus BaseNamespace. Example:
            // BaseNamespace "EvbeDex.Web.Pages.", base type EvbeDex.Web.Pages.MailManage and ID
            // btnNew give "MailManage_btnNew", which is looked up as "mailmanage_btnnew".
            if (string.IsNullOrEmpty(ConfigID))
            {
                string @base = BaseNamespace;
                string pagename = this.Page.GetType().BaseType.ToString();
                if (pagename.StartsWith(@base))
                    pagename = pagename.Substring(@base.Length);
                ConfigID = pagename + "_" + this.ID;
            }
            if (!string.IsNullOrEmpty(ConfigID))
            {
                // The app-wide file is read first and the theme file second, so a matching theme
                // entry overrides the app-wide one. A matching entry always replaces the image,
                // even when its image is null, but its text id applies only when non-empty.
                Dictionary<string, ButtonBarConfigItem> items = GetConfigFile(null);
                if (items != null)
                {
                    ButtonBarConfigItem ci;
                    if (items.TryGetValue(ConfigID.ToLowerInvariant(), out ci))
                    {
                        if (!string.IsNullOrEmpty(ci.TextResourceID))
                            resourceIDGlobal = ci.TextResourceID;
                        imageFile = ci.Image;
                    }
                }
                // With no page theme, this reads the same cache entry as the app-wide lookup.
                items = GetConfigFile(this.Page.Theme);
                if (items != null)
                {
                    ButtonBarConfigItem ci;
                    if (items.TryGetValue(ConfigID.ToLowerInvariant(), out ci))
                    {
                        if (!string.IsNullOrEmpty(ci.TextResourceID))
                            resourceIDGlobal = ci.TextResourceID;
                        imageFile = ci.Image;
                    }
                }
            }
            // Explicit properties win over config, so a non-empty ImageFile replaces the resolved
            // image.
            if (!string.IsNullOrEmpty(ImageFile))
                imageFile = ImageFile;
            // Text comes from the resource whenever a text id was resolved from config or from
            // the ResourceIDGlobal property. Otherwise the Text property is shown instead.
            if (!string.IsNullOrEmpty(ResourceIDGlobal))
                resourceIDGlobal = ResourceIDGlobal;

            // {2} opens the anchor that the template's literal </a> closes, so GetBeginAnchorTag
            // overrides must return only an opening tag. The wrapper div's id is the ClientID, and
            // the text is either the looked-up resource or the Text property.
            output.Write(@"
				    <div id=""{3}"" class=""ButtonBarDivElement"">
					    {2}
							<span class=""ButtonBarLeftWrap"">
								<span class=""ButtonBarRightWrap"">
									<span class=""ButtonBarInnerWrap"">
										<div class=""ButtonBarMenuIcon"">{0}</div>
										<div class=""ButtonBarMenuIconText"">{1}</div>
									</span>
								</span>
						    </span>
					    </a>
				    </div>", GetImageTag(imageFile), string.IsNullOrEmpty(resourceIDGlobal) ? Text : ResourceManager.GetGlobalResourceString(resourceIDGlobal), GetBeginAnchorTag(TabIndex), this.ClientID);

            // The script assigns a global ToggleSearchClear function, so when several such
            // controls share a page, the one rendered last defines it.
            if (this.RegisterForToggleSearch)
            {
                output.Write("<script type='text/javascript'>ToggleSearchClear = function() {{ {0} {1}; return false; }}</script>", this.JavascriptBeforePostback, this.Page.ClientScript.GetPostBackEventReference(this, ""));
            }
        }

        /// <summary>
        /// Builds an image wrapped in a complete anchor with tabindex -1, using the ImageFile
        /// property only. In design mode the path is app-relative under the _base theme; otherwise
        /// it is an absolute virtual path under the current theme. With no ImageFile the src is
        /// empty.
        /// </summary>
        private string GetImageHtml()
        {
            string imageSrc = "";
            if (!string.IsNullOrEmpty(ImageFile))
            {
                // If we're inside Visual Studio use the base skin (icon might have been checked in w/ new skin)
                if (this.Site != null && this.Site.DesignMode)
                    imageSrc = "~/App_Themes/_base/Images/Icons/ButtonBar/" + ImageFile;
                else
                    imageSrc = String.Format("{0}App_Themes/{1}/Images/Icons/ButtonBar/{2}", WebPath.VirtualAppPath, this.Page.Theme, ImageFile);
            }
            return String.Format("{0}<img src='{1}' align='bottom' /></a>", GetBeginAnchorTag(-1), imageSrc);
        }

        /// <summary>
        /// Returns only the opening anchor tag. The first match wins: NavigateURL, then
        /// ClientSideScriptOnClick, then a postback to this control that runs
        /// JavascriptBeforePostback first.
        /// </summary>
        protected virtual string GetBeginAnchorTag(int tabindex)
        {
            if (NavigateURL != null && NavigateURL != "")
            {
                string targetstr = "";
                string navstr = "window.location.href";
                if (NavigateTarget != null && NavigateTarget != "")
                {
                    targetstr = " target=\"" + NavigateTarget + "\"";
                    if (NavigateTarget == "_parent")
                        navstr = "parent.location.href";
                }
                // With no target or with "_parent", the click navigates by script and returns
                // false so the href is not followed as well. For any other target, the plain link
                // lets the browser open the target window. The URL goes through
                // TextHelper.EscapeString before it is placed in both href and the script literal.
                if (NavigateTarget == "_parent" || targetstr.IsNullOrEmpty())
                    return string.Format("<a class=\"ButtonBarAnchor\" href=\"{0}\"{1} onclick=\"{3} = '{0}'; return false;\" tabindex='{2}'>", TextHelper.EscapeString(NavigateURL), targetstr, tabindex, navstr);

                return String.Format("<a class=\"ButtonBarAnchor\" href=\"{0}\"{1} tabindex='{2}'>", TextHelper.EscapeString(NavigateURL), targetstr, tabindex, navstr);
            }
            else if (!string.IsNullOrEmpty(ClientSideScriptOnClick))
            {
                // The script is inserted as written into a double-quoted onclick attribute, so it
                // must not contain double quotes.
                return string.Format("<a class=\"ButtonBarAnchor\" target=\"_self\" href=\"#\" tabindex='{1}' onclick=\"{0}; return false;\">", ClientSideScriptOnClick, tabindex);
            }
            else
            {
                // The postback reference targets this control, so the click comes back through
                // RaisePostBackEvent with an empty argument.
                return string.Format("<a class=\"ButtonBarAnchor\" target=\"_self\" href=\"#\" tabindex='{1}' onclick=\"{2} {0}; return false;\">", this.Page.ClientScript.GetPostBackEventReference(this, ""), tabindex, JavascriptBeforePostback);
            }
        }
        /// <summary>
        /// Returns an empty string when no image is resolved, so no img element is written.
        /// Otherwise the src is an absolute virtual path under the current theme's ButtonBar icon
        /// folder.
        /// </summary>
        private string GetImageTag(string imagename)
        {
            if (string.IsNullOrEmpty(imagename))
                return "";
            string imgTag = "<img src='" + WebPath.VirtualAppPath + "App_Themes/" + this.Page.Theme + "/Images/Icons/ButtonBar/" + imagename + "' />";
            return imgTag;
        }

        #region IPostBackEventHandler Members

        /// <summary>
        /// ASP.NET calls this on the postback that targets this control. The argument reaches Click
        /// handlers inside ButtonBarIconEventArgs, and with no handlers nothing happens.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (Click != null)
                Click(this, new ButtonBarIconEventArgs(eventArgument));
        }

        #endregion

        public event EventHandler Click;
        /// <summary>
        /// Raises Click with caller-supplied arguments, for use by subclasses.
        /// </summary>
        protected virtual void OnClick(ButtonBarIconEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }
    }

    /// <summary>
    /// Control for rendering our Icon Sprites
    /// </summary>
    public class ButtonBarEditIcon : ButtonBarIcon
    {
        public static IHideDeleteBoxProvider HideDeleteBoxProvider;
        public ButtonBarEditIcon()
        {
            this.ResourceIDGlobal = "@Edit";
        }
        /// <summary>
        /// Writes the base button, whose anchor calls DoEdit_&lt;ClientID&gt;(), and then writes
        /// that function. The function asks the grid for the selected row's URL and either acts on
        /// it or shows an alert: the no-selection text when no row is selected, the general edit
        /// error text otherwise.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
        {
            // If we're inside Visual Studio render a placeholder
            if (this.Site != null && this.Site.DesignMode)
            {
                string rid = ResourceIDGlobal;
                if (rid.StartsWithInvariant("buttonbar_") && rid.Length > "buttonbar_".Length)
                    rid = rid.Substring("buttonbar_".Length);
                output.Write("<div style='border: dotted 1px gray; background-color: silver; margin: 2px; padding: 2px;'>[" + this.ID + "]<br/>" + rid + "</div>");
                return;
            }

            base.Render(output);

            string navnullerror = ResourceManager.GetGlobalResourceString("@EditErrorText");
            string navnoselectionerror = ResourceManager.GetGlobalResourceString("@EditNoSelectionErrorText");
            string showalerts = "";
            // A ShowAlerts value of "false" (any case, surrounding spaces ignored) puts a return
            // before the alerts, so a missing URL ends silently. Any other value, or null, keeps
            // the alerts.
            if (this.ShowAlerts != null)
                showalerts = this.ShowAlerts.ToLowerInvariant().Trim() == "false" ? "return;" : "";

            string actionString = "";
            // NavigateTarget decides what happens with the URL. "_blank" opens a new window;
            // "doubleclick" replays a double click on the grid's first selected row and ignores
            // the URL; anything else navigates the current window.
            switch (NavigateTarget)
            {
                case "_blank":
                    actionString = @"window.open(url);";
                    break;
                case "doubleclick":
                    // HyperGridControl must name a HyperGrid on the page, because the lookup
                    // result is dereferenced for its ClientID.
                    actionString = string.Format(@"var grid = {0}; var row = grid.GetSelectedRows()[0]; grid.DoDoubleClick(grid, row);", this.FindControl<EvbeDex.HyperControls.HyperGrid>(HyperGridControl).ClientID);
                    break;
                default:
                    actionString = @"location.href = url;";
                    break;
            }

            // The grid is reached as a global named by its client id, and self.<id> == null ends
            // the function when that object is absent on the client. The error texts are placed
            // inside single-quoted script strings.
            output.Write(@"
                    <script type='text/javascript'>
	                    function DoEdit_{0}() 
	                    {{ 
		                    if (self.{1} == null) return; 
		                    var url = {1}.GetUrlForSelectedRow(); 
		                    if (url!=null) 
		                    {{ 
			                    {2}
		                    }} 
		                    else 
		                    {{ 
                                {3}
			                    if ({1}.GetSelectedRows().length == 0) 
			                    {{ 
				                    ShowAlertWindow('" + navnoselectionerror + @"'); 
			                    }} 
			                    else 
			                    {{ 
				                    ShowAlertWindow('" + navnullerror + @"'); 
			                    }} 
		                    }}
	                    }}
                    </script>", ClientID, this.FindControl<EvbeDex.HyperControls.HyperGrid>(HyperGridControl).ClientID, actionString, showalerts);
        }

        /// <summary>
        /// Id of the grid, matched by FindControl against the end of each HyperGrid's ClientID.
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string HyperGridControl
        {
            get
            {
                return (string)this.ViewState["HyperGridControl"];
            }
            set { this.ViewState["HyperGridControl"] = value; }
        }
            
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string ShowAlerts
        {
            get
            {
                return (string)this.ViewState["ShowAlerts"];
            }
            set { this.ViewState["ShowAlerts"] = value; }
        }
        
        /// <summary>
        /// Returns the name of the function Render writes, so other script can call it, e.g.
        /// "DoEdit_ctl00_main_edit" followed by "()".
        /// </summary>
        public string GetJavascriptCommand()
        {
            return "DoEdit_" + this.ClientID;
        }
        /// <summary>
        /// Ignores NavigateURL and ClientSideScriptOnClick; every click calls the DoEdit function.
        /// </summary>
        protected override string GetBeginAnchorTag(int tabindex)
        {
            return string.Format("<a class=\"ButtonBarAnchor\" href=\"#\" tabindex='{1}' onclick=\"{0}(); return false;\">", GetJavascriptCommand(), tabindex);
        }

        /// <summary>
        /// Searches the whole page tree, starting from the Page.
        /// </summary>
        public T FindControl<T>(string id)
            where T : Control
        {
            return FindControl<T>(this.Page, id);
        }
        /// <summary>
        /// Depth-first search of the control tree. A control of type T matches when its ClientID
        /// equals id ignoring case or ends with "_" + id; for example, id "grid" matches ClientID
        /// "ctl00_main_grid". A T control that does not match is skipped without searching its
        /// children, since only non-T controls are descended into. Returns null when nothing
        /// matches.
        /// </summary>
        public static T FindControl<T>(System.Web.UI.Control startingControl, string id)
            where T : Control
        {
            T result = default(T);
            int num = startingControl.Controls.Count;
            if (num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    Control ctr = startingControl.Controls[i];
                    if ((ctr is T))
                    {
                        result = startingControl.Controls[i] as T;
                        if ((string.Compare(id, result.ClientID, true) == 0) || result.ClientID.EndsWith("_" + id))
                            break;
                        result = default(T);
                    }
                    else
                    {
                        result = FindControl<T>(ctr, id);
                        if (result != null)
                            break;
                    }
                }
            }
            return result;
        }
    }
}
