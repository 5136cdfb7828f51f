using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.Design.WebControls;
using EvbeDex.Common;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// A simple button rendered as an anchor with nested spans for CSS styling
	/// </summary>
	[DefaultProperty("ResourceIDGlobal")]
	[ToolboxData("<{0}:ButtonBarIcon runat=\"server\" />"), DefaultEvent("Click")]
	public class SimpleButton : WebControl, IPostBackEventHandler
	{
		[Category("Appearance"), DefaultValue(""), Bindable(true)]
		public string JavascriptBeforePostback
		{
			get
			{
				return (string)(this.ViewState["JavascriptBeforePostback"]);
			}
			set
			{
				this.ViewState["JavascriptBeforePostback"] = value;
			}
		}

		/// <summary>
		/// The ResourceID for the button's text in the Global Resource library
		/// </summary>
		[DefaultValue(""), Bindable(true), Category("Appearance")]
		public string ResourceIDGlobal
		{
			get
			{
				return (string)(this.ViewState["ResourceIDGlobal"]);
			}
			set
			{
				this.ViewState["ResourceIDGlobal"] = value;
			}
		}

		/// <summary>
		/// The text to display
		/// </summary>
		[DefaultValue(""), Bindable(true), Category("Appearance")]
		public string Text
		{
			get
			{
				return (string)(this.ViewState["Text"]);
			}
			set
			{
				this.ViewState["Text"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the target frame for the NavigateURL
		/// </summary>
		[DefaultValue(""), Bindable(true), Category("Behavior")]
		public string NavigateTarget
		{
			get
			{
				return (string)(this.ViewState["NavigateTarget"]);
			}
			set
			{
				this.ViewState["NavigateTarget"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the target URL to navigate to
		/// </summary>
		[DefaultValue(""), Bindable(true), Category("Behavior")]
		public string NavigateURL
		{
			get
			{
				return (string)(this.ViewState["NavigateURL"]);
			}
			set
			{
				this.ViewState["NavigateURL"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the client side script to execute
		/// </summary>
		[Category("Behavior"), DefaultValue(""), Bindable(true)]
		public string ClientSideScriptOnClick
		{
			get
			{
				return (string)(this.ViewState["ClientSideScriptOnClick"]);
			}
			set
			{
				this.ViewState["ClientSideScriptOnClick"] = value;
			}
		}

		/// <summary>
		/// Renders the control to the specified HTML writer.
		/// </summary>
		/// <param name="output">HTML writer.</param>
		protected override void Render(HtmlTextWriter output)
		{
			if (this.Site != null && this.Site.DesignMode == true)
			{
                // A null ResourceIDGlobal throws here in the designer, since the getter returns
                // whatever ViewState holds.
                string t = this.ResourceIDGlobal;

                // The prefix is removed only when text follows it, so a bare "buttonbar_" is shown
                // as is.
                if (t.StartsWithInvariant("buttonbar_") == true && t.Length > "buttonbar_".Length)
                {
                    t = t.Substring("buttonbar_".Length);
                }

				output.Write("<div style='border: dotted 1px gray; background-color: silver; margin: 2px; padding: 2px;'>[" + this.ID + "]<br/>" + t + "</div>");
				return;
			}

			string resid = "";

			if (ResourceIDGlobal != "")
			{
				resid = ResourceIDGlobal;
			}

			// The opening anchor from GetBeginAnchorTag is argument {1} and is written first, so
			// that tag must stay unclosed for the closing tag written here.
			output.Write("{1}<span class=\"sbOut\"><span class=\"sbIn\"><span class=\"sbText\">{0}</span></span></span></a>",
				string.IsNullOrEmpty(ResourceIDGlobal) ? Text : ResourceManager.GetGlobalResourceString(resid),
				GetBeginAnchorTag(this.TabIndex));
		}


		/// <summary>
        /// Returns the beginning full anchor tag specific to SimpleButton
        /// </summary>
        protected virtual string GetBeginAnchorTag(int tabindex)
        {
            if (!string.IsNullOrEmpty(NavigateURL))
            {
                string target = "";
                string docloc = "window.location.href";
                if (!string.IsNullOrEmpty(NavigateTarget))
                {
                    target = string.Format(" target=\"{0}\"", NavigateTarget);
                    // With a target the link is a plain href; the docloc value is only used by the
                    // onclick in the branch without a target.
                    docloc = "parent.location.href";
                }

                if (target != "")
                {
                    return string.Format(
                        "<a class=\"SimpleButton\" href=\"{0}\"{1} tabindex='{2}'>",
                        TextHelper.EscapeString(NavigateURL),
                        target,
                        tabindex,
                        docloc
                        );
                }
                else
                {
                    // Without a target, the click sets window.location.href to the escaped URL and
                    // returns false, so the browser does not also follow the href.
                    return string.Format(
                        "<a class=\"SimpleButton\" href=\"{0}\"{1} onclick=\"{3} = '{0}'; return false;\" tabindex='{2}'>",
                        TextHelper.EscapeString(NavigateURL),
                        target,
                        tabindex,
                        docloc
                        );
                }
            }

            // NavigateURL takes precedence, so this script runs only when no URL is set, and
            // postback happens only when neither is set.
            if (!string.IsNullOrEmpty(ClientSideScriptOnClick))
            {
                return string.Format(
                    "<a class=\"SimpleButton\" target=\"_self\" href=\"#\" tabindex='{1}' onclick=\"{0}; return false;\">",
                    ClientSideScriptOnClick,
                    tabindex
                    );
            }

            // JavascriptBeforePostback is placed before the postback call, so it runs first in the
            // same onclick handler.
            return string.Format(
                "<a class=\"SimpleButton\" target=\"_self\" href=\"#\" tabindex='{1}' onclick=\"{2} {0}; return false;\">",
                Page.ClientScript.GetPostBackEventReference(this, ""),
                tabindex,
                this.JavascriptBeforePostback
                );
        }

		public static string BaseNamespace = "";

		#region IPostBackEventHandler Members

		/// <summary>
		/// Called by ASP.NET when this control's postback reference fires; the event argument is
		/// always empty here because the reference is built with "".
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			if (onClickHandlers != null)
			{
				// The argument is wrapped in ButtonBarIconEventArgs, so handlers may cast
				// EventArgs to that type.
				this.onClickHandlers(this, new ButtonBarIconEventArgs(eventArgument));
			}
		}

		#endregion

		event EventHandler onClickHandlers;
		/// <summary>
		/// Event that is fired when the user clicks on the control
		/// </summary>
		public event EventHandler Click
		{
			add { this.onClickHandlers += value; }
			remove { this.onClickHandlers -= value; }
		}

		/// <summary>
		/// Raises the Click event.
		/// </summary>
		/// <param name="e">Arguments for the event.</param>
		protected virtual void OnClick(ButtonBarIconEventArgs e)
		{
			if (onClickHandlers != null)
			{
				this.onClickHandlers(this, e);
			}
		}
	}
}
