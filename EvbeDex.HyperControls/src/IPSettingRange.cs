/*
 * Text setting that takes a start and an end IP address in two text boxes, laid out as "start -
 * end". CreateControls rebuilds the setting cell around the inherited box and a second box.
 * RegisterClientModules adds the IP and range client validators, pointing the range one at the
 * second box. Validate checks both boxes on the server after the base checks pass.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Net;

namespace EvbeDex.HyperControls
{
    public class IPSettingRange : TextSetting
    {
        public TextBox TextBox2 = new TextBox();
        /// <summary>
        /// IPBox in stand alone mode
        /// </summary>
        public IPSettingRange() : base()
        {
            // Both boxes are 15 columns wide, the length of the longest dotted address,
            // 255.255.255.255.
            this.Columns = 15;
            TextBox2.Columns = 15;
        }

        [Bindable(true), Category("Appearance"), DefaultValue("")]
        public string Text2
        {
            get
            {
                return TextBox2.Text;
            }
            set
            {
                TextBox2.Text = value;
            }
        }

        /// <summary>
        /// Register the client script modules
        /// </summary>
        /// <param name="settings"></param>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
            base.RegisterClientModules(settings);

            settings.VMs.Add("vmIP");
            settings.VMs.Add("vmIPRange");
            // The range validator gets the second box's client ID as its parameter.
            settings.VPs["vmIPRange"] = TextBox2.ClientID;
        }

        /// <summary>
        /// Overrided the CreateChildControles and allow to use TextBox directly
        /// </summary>
        protected override void CreateControls()
        {
            base.CreateControls();

            // Whatever the base put in the cell is removed, and the cell is rebuilt in this order:
            // first box, dash, second box, then any right labels.
            colSetting.Controls.Clear();
            colSetting.Controls.Add(this.TextBox);
            colSetting.Controls.Add(new LiteralControl(" - "));
            TextBox2.ID = this.ID + "_SettingText2";
            TextBox2.CssClass = "text";
            colSetting.Controls.Add(TextBox2);

            if (this.RightLabelResourceID.HasValue())
                colSetting.Controls.Add(new LiteralControl(" " + GlobalString(this.RightLabelResourceID)));
            if (this.RightLabelResourceID2.HasValue())
                colSetting.Controls.Add(new LiteralControl(" " + GlobalString(this.RightLabelResourceID2)));
        }

        /// <summary>
        /// Returns true only when both boxes hold four-part dotted addresses that
        /// IPAddress.TryParse accepts. It ignores RequiresValue, so an empty box gives false.
        /// </summary>
        public bool HasIP()
        {
            IPAddress ip;

            // dont' allow non IP's. ex -- What if they enter a subnet mask?
            if (TextBox.Text.Split('.').Length != 4 || !IPAddress.TryParse(TextBox.Text, out ip)) return false;
            if (TextBox2.Text.Split('.').Length != 4 || !IPAddress.TryParse(TextBox2.Text, out ip)) return false;

            return true;
        }

        /// <summary>
        /// Validate the current control
        /// </summary>
        /// <param name="validationGroup"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public override bool Validate(string validationGroup, out string reason)
        {
            reason = string.Empty;
            if (!this.Visible || ReadOnly || !this.IsInValidationGroup(validationGroup)) return true;
            if (!base.Validate(validationGroup, out reason)) return false;

            IPAddress ip;

            // dont' allow non IP's. ex -- What if they enter a subnet mask?
            if (RequiresValue || !TextBox.Text.IsNullOrEmpty())
            {
                if (TextBox.Text.Split('.').Length != 4 || !IPAddress.TryParse(TextBox.Text, out ip))
                {
                    reason = String.Format(GlobalString("@Validation_IP"), GlobalString(this.LabelResourceID));
                    return false;
                }
            }

            if (RequiresValue || !TextBox2.Text.IsNullOrEmpty())
            {
                if (TextBox2.Text.Split('.').Length != 4 || !IPAddress.TryParse(TextBox2.Text, out ip))
                {
                    reason = String.Format(GlobalString("@Validation_IP"), GlobalString(this.LabelResourceID));
                    return false;
                }
            }

            return true;
        }
    }
}
