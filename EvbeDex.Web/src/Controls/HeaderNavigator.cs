/*
 * Writes the top navigation bar as an HTML table built from the sections in
 * NavigationSection.Navigation, in their enumeration order. OnInit replaces Type with the current
 * user's type. CreateNavigator keeps only sections whose Type string contains that type and whose
 * requirement check passes, and writes either a spacer splitter cell or an icon cell from
 * IconFormatString for each.
 */
using System;
using System.Web.UI;
using EvbeDex.Common;
using System.Text;

namespace EvbeDex.Web.Controls
{
    public class HeaderNavigator : Control
    {
        public string Type = "User";
        /// <summary>
        /// When false, the section named usercollaboration is left out even when it qualifies.
        /// </summary>
        public bool ShowCollaboration = true;

        public string SplitterFormatString = "<td class=\"TopMenuSplitter\">{0}</td>";
        /// <summary>
        /// <para>{0}=NavigationUrl</para>
        /// <para>{1}=LanguageEntry</para>
        /// <para>{2}=SectionName</para>
        /// <para>{3}=ImageThemePath</para>
        /// <para>{4}=OnClickString</para>
        /// </summary>
        public string IconFormatString = @"
<td id=""TopMenuIcon_{2}"" class=""TopMenuIconCell"">
	<div class=""ButtonBarDivElement"">
		<a class=""ButtonBarAnchor"" href=""{0}"" onclick=""{4}"">
			<span class=""ButtonBarLeftWrap"">			
				<span class=""ButtonBarRightWrap"">
					<span class=""ButtonBarInnerWrap"">
						<div class=""ButtonBarMenuIcon"" id=""TopMenuIconImage_{2}""><img src=""{3}"" /></div>
						<div class=""ButtonBarMenuIconText"">{1}</div>
					</span>
				</span>
			</span>
		</a>
	</div>
</td>
";

        protected override void Render(HtmlTextWriter output)
        {
            // Design mode writes nothing.
            if (this.Site != null && this.Site.DesignMode)
            {
                output.Write("");
                return;
            }
            output.Write(CreateNavigator());
        }

        protected override void OnInit(EventArgs e)
        {
            // Overwrites any Type given in markup, since declarative property values are applied
            // before Init runs.
            Type = NavigationSection.GetUserType();
            base.OnInit(e);
        }

        public string CreateNavigator()
        {
            StringBuilder output = new StringBuilder();
            output.AppendLine(@"<div class=""TopBarIconMenu""><table class=""MenuBarTable""><tr><td class=""TopBarLeft""><img src=""" + WebPath.VirtualAppPath + @"s.gif"" /></td>");

            foreach (NavigationSection ns in NavigationSection.Navigation.Values)
            {
                // Type is a substring test, so a section Type of "User,Admin" contains "User".
                // Requirements are checked only for sections that pass the type test.
                if (ns.Type.IndexOf(this.Type) != -1 && ns.FireCheckRequirements())
                {
                    if (ns.IsSplitter)
                    {
                        output.AppendFormat(SplitterFormatString, @"<img src=""" + WebPath.VirtualAppPath + @"s.gif"" />");
                    }
					else if (!ShowCollaboration && ns.SectionName.EqualsInvariant("usercollaboration"))
					{}
                    else
                    {
                        // The href points to default.aspx?section=<name>, but the onclick calls
                        // UpdateSection, cancels bubbling and returns false, so with script
                        // enabled the link itself is not followed.
                        output.AppendFormat(IconFormatString,
                            WebPath.VirtualAppPath + "default.aspx?section=" + ns.SectionName
                            , ResourceManager.GetGlobalResourceString(ns.LanguageEntry)
                            , ns.SectionName
                            , WebPath.VirtualSkinPath + Page.Theme + "/Images/Icons/IconMenu/" + ns.SectionName + ".png"
                            , "UpdateSection('" + ns.SectionName + "'); event.cancelBubble=true; return false;");
                    }
                }
            }

            output.AppendLine(@"<td class=""TopBarRight""><img src=""" + WebPath.VirtualAppPath + @"s.gif"" /></td></tr></table></div>");

            return output.ToString();
        }

    }
}
