using System;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// IP text-box UI.
    /// </summary>
    public class IPSetting : TextSetting
    {
        /// <summary>
        /// Constructor - creates the default settings
        /// </summary>
        public IPSetting()
        {
            // Default control settings
            Columns = 15;
        }

        /// <summary>
        /// Adds validation modules for the control to the settings object.
        /// </summary>
        /// <param name="settings">ValidationSettings object</param>
        protected override void RegisterClientModules(ValidationSettings settings)
        {
            // Call base for hook...
            base.RegisterClientModules(settings);

            // Add our extra module
            settings.VMs.Add("vmIP");
        }

        /// <summary>
        /// Gets whether the control has an IP
        /// </summary>
        /// <returns>Has IP</returns>
        public bool HasIP()
        {
            // Simple quickie test to see if control has a legal IP in it
            string[] strDotSplit = TextBox.Text.Split('.');
            // Dot count is checked first because TryParse also accepts short forms such as "10.1"
            // and IPv6 text; requiring four parts limits input to dotted IPv4 form.
            System.Net.IPAddress ipData;
            return (strDotSplit.Length == 4 && System.Net.IPAddress.TryParse(TextBox.Text, out ipData));
        }

        /// <summary>
        /// Server-side validation: Checks for valid data.
        /// </summary>
        /// <param name="validationGroup"></param>
        /// <param name="reason">out Error text describing what field stopped the validation</param>
        /// <returns>Passed validation</returns>
        public override Boolean Validate(String validationGroup, out String reason)
        {
            reason = String.Empty;
            // Hidden, read-only or out-of-group controls always pass, so base checks are not run
            // for them.
            if (!Visible || ReadOnly || !IsInValidationGroup(validationGroup))
                return true;

            // Validate normal TextSetting stuff first 
            if (!base.Validate(validationGroup, out reason))
                return false;

            // An empty optional box passes; the IP format check only applies when a value is
            // required or something was typed.
            if (RequiresValue || !String.IsNullOrEmpty(TextBox.Text))
            {
                // Simple quickie test to see if data has a valid IP in it
                string[] strDotSplit = TextBox.Text.Split('.');
                System.Net.IPAddress ipData;
                if (strDotSplit.Length != 4 || !System.Net.IPAddress.TryParse(TextBox.Text, out ipData))
                {
                    // The message resource takes the field label as its first format argument.
                    reason = String.Format(GlobalString("@Validation_IP"), GlobalString(LabelResourceID));
                    return false;
                }
            }

            // All things pass!
            return true;
        }
    }
}
