using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// An image button that renders as a link posting back with the argument "DoClick", and that
    /// detects this postback itself during load to raise its click. Its settings are kept in view
    /// state. With HasToggle set, each click flips IsToggled, which switches the image and the CSS
    /// class. Its own Render writes nothing; the markup comes only from RenderIcon, which the
    /// toolbar calls.
    /// </summary>
    public class TextToolbarIcon : ImageButton
    {
        public string GUID;
        public TextToolbarIcon()
        {
            // A new random value per instance, so it differs on every request.
            this.GUID = System.Guid.NewGuid().ToString();
        }

        [Category("Appearance")]
        [DefaultValue("")]
        [Bindable(true)]
        public string AutoImageUrl
        {
            // File name under the theme's 16x16 image folder. A null value reads back as "", so
            // Trim in RenderIcon does not see null.
            get { return (string)ViewState["AutoImageUrl"] ?? ""; }
            set { ViewState["AutoImageUrl"] = value; }
        }

        [Category("Appearance")]
        [DefaultValue("")]
        [Bindable(true)]
        public string ResourceIDGlobalAlt
        {
            // Key of a global resource string used for the alt and title text. Unlike the image
            // settings, it can read back as null.
            get { return (string)ViewState["ResourceIDGlobalAlt"]; }
            set { ViewState["ResourceIDGlobalAlt"] = value; }
        }

        [Category("Appearance")]
        [DefaultValue("")]
        [Bindable(true)]
        public string ToggleAutoImageUrl
        {
            get { return (string)ViewState["ToggleAutoImageUrl"] ?? ""; }
            set { ViewState["ToggleAutoImageUrl"] = value; }
        }

        public bool IsToggled
        {
            // A missing entry reads as false. Because it is stored in view state, it carries
            // across postbacks while view state is enabled.
            get { return ViewState["IsToggled"] == null ? false : (bool)ViewState["IsToggled"]; }
            set { ViewState["IsToggled"] = value; }
        }

        [Category("Appearance")]
        [DefaultValue(false)]
        [Bindable(true)]
        public bool HasToggle
        {
            get { return ViewState["HasToggle"] == null ? false : (bool)ViewState["HasToggle"]; }
            set { ViewState["HasToggle"] = value; }
        }

        [Category("Appearance")]
        [DefaultValue(true)]
        [Bindable(true)]
        public bool HasHoverEffect
        {
            // Defaults to true when it has never been set.
            get { return ViewState["HasHoverEffect"] == null ? true : (bool)ViewState["HasHoverEffect"]; }
            set { ViewState["HasHoverEffect"] = value; }
        }

        /// <summary>
        /// Left empty so that direct rendering writes nothing; the markup comes only from
        /// RenderIcon.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {

        }

        protected override void OnLoad(EventArgs e)
        {
            HttpRequest request = HttpContext.Current.Request;
            // Matches the form fields filled by the __doPostBack link from RenderIcon: the target
            // must equal this ClientID and the argument must be "DoClick".
            if (request.Form["__EVENTTARGET"] != null && request.Form["__EVENTTARGET"] == this.ClientID &&
                request.Form["__EVENTARGUMENT"] != null && request.Form["__EVENTARGUMENT"] == "DoClick")
            {
         
                // Zero coordinates, because the link carries no click position. This runs before
                // base.OnLoad, so click handlers and the toggle run before this control's Load
                // handlers.
                this.OnClick(new ImageClickEventArgs(0, 0));
            }
            base.OnLoad(e);
        }

        public void RenderIcon(HtmlTextWriter writer)
        {
            // For example, theme "Blue" with "bold.gif" gives VirtualSkinPath +
            // "Blue/Images/16x16/bold.gif". If AutoImageUrl is empty, any ImageUrl set elsewhere
            // stays.
            if(AutoImageUrl.Trim().Length > 0)
                this.ImageUrl = WebPath.VirtualSkinPath + Page.Theme + "/Images/16x16/" + AutoImageUrl;

            // The toggled image is used only when HasToggle and IsToggled are both set and
            // ToggleAutoImageUrl is non-empty; otherwise the normal image is used.
            if(HasToggle && IsToggled && ToggleAutoImageUrl.Trim().Length > 0)
                this.ImageUrl = WebPath.VirtualSkinPath + Page.Theme + "/Images/16x16/" + ToggleAutoImageUrl;
            else if(HasToggle && IsToggled && AutoImageUrl.Trim().Length > 0)
                this.ImageUrl = WebPath.VirtualSkinPath + Page.Theme + "/Images/16x16/" + AutoImageUrl;


            string toolTipHTML = "";
            if (!string.IsNullOrEmpty(ResourceIDGlobalAlt))
                toolTipHTML = EvbeDex.Common.ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent(ResourceIDGlobalAlt);

            // Double quotes become single quotes so the text fits inside the double-quoted alt and
            // title attributes.
            if (!string.IsNullOrEmpty(toolTipHTML) && toolTipHTML.Trim().Length > 0)
                toolTipHTML = " alt=\"" + toolTipHTML.Replace('"', '\'') + "\" title=\"" + toolTipHTML.Replace('"', '\'') + "\" ";

            // The class reflects the state at render time, after any click in OnLoad has already
            // flipped it.
            writer.WriteLine("<a" + toolTipHTML + " href=\"javascript:__doPostBack('" + this.ClientID + "', 'DoClick');\" class=\"" + ((HasToggle && IsToggled) ? "TextToolbarIconOn" : "TextToolbarIconOff") + "\">");
            // Writes the img tag using the ImageUrl chosen above.
            base.Render(writer);
            writer.WriteLine("</a>");

        }

        protected override void OnClick(ImageClickEventArgs e)
        {
            // The state flips before base.OnClick, so Click handlers see the new value.
            if (this.HasToggle)
                IsToggled = !IsToggled;
            base.OnClick(e);
        }
    }
}
