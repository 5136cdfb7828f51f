/*
 * Extends the text setting with two optional image links placed after the text box. One opens a
 * pop-up page for inserting an existing translatable token and the other opens one for adding a
 * new translatable string. The constructor builds the links, images and spacers once, and the
 * image URL properties write straight into the images. CreateControls adds the links and their
 * client script only when ShowTranslationControls is set.
 */
using System.Drawing;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Security.Permissions;
using System.Web.UI;

namespace EvbeDex.HyperControls
{
    public class TextSettingEx : TextSetting
    {
        private readonly System.Web.UI.WebControls.Image CreateNewImage;
        private readonly HyperLink CreateNewLink;
        private readonly System.Web.UI.WebControls.Image InsertExistingImage;
        private readonly HyperLink InsertExistingLink;
        /// <summary>
        /// Spacers that each emit a non-breaking space before a link; PassThrough writes the text
        /// without encoding.
        /// </summary>
        private readonly Literal Spacer1, Spacer2;

        public TextSettingEx()
        {
            Spacer1 = new Literal { Text = "&nbsp;", Mode = LiteralMode.PassThrough, EnableViewState = false };
            Spacer2 = new Literal { Text = "&nbsp;", Mode = LiteralMode.PassThrough, EnableViewState = false };

            InsertExistingImage = new System.Web.UI.WebControls.Image { ImageAlign = ImageAlign.AbsMiddle, EnableViewState = false };
            // "#" keeps the anchor on the page, and the onclick handler set in CreateControls
            // returns false so the browser does not follow it.
            InsertExistingLink = new HyperLink { NavigateUrl = "#", EnableViewState = false };
            // The image is the link's child, so the image is the clickable content.
            InsertExistingLink.Controls.Add(InsertExistingImage);

            CreateNewImage = new System.Web.UI.WebControls.Image { ImageAlign = ImageAlign.AbsMiddle, EnableViewState = false };
            CreateNewLink = new HyperLink { NavigateUrl = "#", EnableViewState = false };
            CreateNewLink.Controls.Add(CreateNewImage);
        }

        /// <summary>
        /// Url for the add translated image
        /// </summary>
        [DefaultValue("")]
        [Category("Appearance")]
        [Bindable(true)]
        public string AddTranslatedImageUrl
        {
            get { return InsertExistingImage.ImageUrl; }
            set { InsertExistingImage.ImageUrl = value; }
        }

        /// <summary>
        /// Whether to show the add translated and create new image
        /// </summary>
        [Category("Appearance")]
        [DefaultValue(false)]
        [Bindable(true)]
        public bool ShowTranslationControls { get; set; }

        /// <summary>
        /// Url for the new translation image
        /// </summary>
        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public string NewTranslationImageUrl
        {
            get { return CreateNewImage.ImageUrl; }
            set { CreateNewImage.ImageUrl = value; }
        }

        protected override void CreateControls()
        {

            // Add output container
            base.CreateControls();

            // Read when CreateControls runs, so the value at that moment decides whether the links
            // are added.
            if (ShowTranslationControls)
            {
                colSetting.Controls.Add(Spacer1);
                colSetting.Controls.Add(InsertExistingLink);
                colSetting.Controls.Add(Spacer2);
                colSetting.Controls.Add(CreateNewLink);

                // Set Events: Add token to text box
                InsertExistingLink.Attributes.Add("onclick", string.Format("ShowTranslationTokens('{0}'); return false;", TextBox.ClientID));
                // Each link passes this text box's client ID to its script function, so the pop-up
                // acts on this text box.
                CreateNewLink.Attributes.Add("onclick", string.Format("ShowNewTranslationToken('{0}'); return false;", TextBox.ClientID));
                // Page paths are prefixed with VirtualAppPath so they resolve from the application
                // root; doubled braces are literal braces in String.Format.
                string strScript = string.Format(@"function ShowTranslationTokens(element)
                {{ ShowGenericRadWindowByElement('{0}UserControls/Popups/frmInsertTranslatableToken.aspx', 350, 500, $get(element), null); }}
                function ShowNewTranslationToken(element)
                {{ ShowGenericRadWindowByElement('{0}UserControls/Popups/frmAddTranslatableString.aspx?mode=insert', 350, 500, $get(element), null); }}", VirtualAppPath);
                // Registered under this type and one key, so several instances on a page emit the
                // block once, while each passes its own element ID through onclick.
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "translatabletokens", strScript, true);
            }
        }
    }
}
