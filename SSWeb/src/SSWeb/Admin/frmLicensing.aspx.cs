/*
 * Drives the license screen: it shows the current key's edition, status, expiry and limits, and
 * guides the admin through entering and activating a key. Page_Load calls HideAll and then
 * ShowIntroPage, which reloads the license and fills the labels through CalcFreeData or
 * CalcLicenseData. Activate or Reactivate reveals the key entry table. The Go button checks the
 * key locally, looks it up with a remote activation service, and then either calls Activate(false)
 * or, for leased keys, shows the email and password table. Whether a Go press looks up or
 * activates depends only on whether that password table is visible. Activate sends an
 * ActivationRequest through LicensingManager and either stores the returned license or maps the
 * result code to an error message.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI.HtmlControls;
using EvbeDex.Common;
using EvbeDex.Licensing;
using EvbeDex.Web.Controls;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;
using System.Web.UI;
using SmarterStats.Config;

namespace SSWeb.Admin
{
    public class frmLicensing : SSWeb.HelperClasses.CustomPage
    {
        #region Controls
        protected ButtonBarIcon ActivateImageButton;
        protected ButtonBarIcon ReactivateImageButton;
        protected ButtonBarIcon ActivateNowGoButton;
        protected ButtonBarIcon ActivateNowCancelButton;
        protected HtmlTable ShowLicensePaidVersionTable;
        protected HtmlTableRow BetaArea;
        protected GlobalizedLabel lblBetaStatus;
        protected System.Web.UI.WebControls.Label lblBeta;
        protected GlobalizedLabel lblLicenseKeyA;
        protected System.Web.UI.WebControls.Label lblLicenseKey;
        protected GlobalizedLabel lblProductEditionA;
        protected System.Web.UI.WebControls.Label lblProductEdition;
        protected HtmlTableRow trExpires;
        protected GlobalizedLabel lblExpiresA;
        protected System.Web.UI.WebControls.Label lblExpires;
        protected GlobalizedLabel lblStatusA;
        protected System.Web.UI.WebControls.Label lblStatus;
        protected GlobalizedLabel lblTypeA;
        protected System.Web.UI.WebControls.Label lblType;
        protected GlobalizedLabel lblLimitsA;
        protected System.Web.UI.WebControls.Label lblLimits;
        protected HtmlTable ActivateNowTable;
        protected GlobalizedLabel lblLicenseKeyLabel;
        protected System.Web.UI.WebControls.TextBox txtLKey;
        protected HtmlTable ActivateNowTablePassword;
        protected GlobalizedLabel lblEmailAddressA;
        protected System.Web.UI.WebControls.TextBox txtEAddress;
        protected GlobalizedLabel lblPassword;
        protected System.Web.UI.WebControls.TextBox txtPassword;
        #endregion

        #region Properties
        /// <summary>
        /// This calls ConfigSite.GetAll on every access. It is read only as an extra format
        /// argument for the Sites line in CalcLicenseData.
        /// </summary>
        private int SiteCount
        {
            get { return ConfigSite.GetAll().Length; }
        }

        private int ServerCount
        {
            get { return ConfigServer.GetAll().Length; }
        }

        /// <summary>
        /// This is true only when the license functionality is Enterprise; GetProductName uses it
        /// to pick the edition label.
        /// </summary>
        private bool IsEnterprise
        {
            get
            {
                return Licensing.Functionality == SSWeb.HelperClasses.Licensing.FunctionalityKeyType.Enterprise;
            }
        }


        #endregion

        #region Event Handlers
        /// <summary>
        /// The handlers are wired on every request, before base.OnInit, so clicks posted back reach
        /// their methods.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            ActivateNowCancelButton.Click += ActivateNowCancelButton_Click;
            ActivateNowGoButton.Click += ActivateNowGoButton_Click;
            ActivateImageButton.Click += ActivateImageButton_Click;
            ReactivateImageButton.Click += ReactivateImageButton_Click;
            this.Load += Page_Load;
            base.OnInit(e);

        }
        protected override void OnPreRender(EventArgs e)
        {
            // This runs on every render, postbacks included, so after an activation the parent
            // frame's version header is rewritten with the new product string. If the parent has
            // no element with that id, the script does nothing.
            ScriptManager.RegisterStartupScript(Page, GetType(), "Annoying", "var el = parent.document.getElementById('PageHeaderVersion'); if (el) el.innerHTML = '" + ProductNameAndVersion.GetRenderedString(2) + "';", true);
            base.OnPreRender(e);
        }
        #endregion

        #region Page Functions
        /// <summary>
        /// Page Load event handler
        /// </summary>
        /// <remarks>
        /// Initializes screen controls and variable
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The summary view is built only on the first request; afterwards each click handler
            // sets visibility itself.
            if (!IsPostBack)
            {
                HideAll();
                ShowIntroPage();
            }
        }

        #endregion

        #region Control Events
        /// <summary>
        /// Event handler for the Activate button click event
        /// </summary>
        /// <remarks>
        /// Hides the screen controls and shows the new key activation controls for entering a license code
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActivateImageButton_Click(object sender, EventArgs e)
        {
            // Everything is hidden first, so only the key entry table and the Go and Cancel
            // buttons remain visible.
            HideAll();
            ActivateNowTable.Visible = true;
            ActivateNowGoButton.Visible = true;
            ActivateNowCancelButton.Visible = true;
            // Both messages are cleared so the outcome of an earlier attempt does not stay on
            // screen.
            this.ResultSuccess = "";
            this.ResultFailure = "";
            // The Go button is reset to its Next look, because the lease branch of
            // ActivateNowGoButton_Click switches it to Save and Activate Now.
            ActivateNowGoButton.ImageFile = "next.png";
            ActivateNowGoButton.ResourceIDGlobal = "@Next";
        }

        /// <summary>
        /// Event handler for the Reactivate click event
        /// </summary>
        /// <remarks>
        /// Shows the reactivate license code controls and prepopulates the license key
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReactivateImageButton_Click(object sender, EventArgs e)
        {
            HideAll();
            ActivateNowTable.Visible = true;
            ActivateNowGoButton.Visible = true;
            ActivateNowCancelButton.Visible = true;

            // Only a real paid key is prefilled; an empty key or the free key leaves the text box
            // as it was.
            if (!String.IsNullOrEmpty(Licensing.CurrentLicenseKey) &&
                Licensing.CurrentLicenseKey != null &&
                Licensing.CurrentLicenseKey != Licensing.FreeKey)
            {
                txtLKey.Text = Licensing.CurrentLicenseKey;
            }

            this.ResultSuccess = "";
            this.ResultFailure = "";
            // This runs the Go step at once with null arguments, which the handler never reads.
            // HideAll has just hidden the password table, so this call does the key check and
            // lookup. A non-lease key therefore reactivates in one click, while a leased key stops
            // at the email and password table.
            ActivateNowGoButton_Click(null, null);
        }

        /// <summary>
        /// Event handler for the Go Button click event
        /// </summary>
        /// <remarks>
        /// Determines controls to show based on input
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActivateNowGoButton_Click(object sender, EventArgs e)
        {
            // A visible password table means an earlier press already found a leased key, so this
            // press sends the activation with the account email and password.
            if (ActivateNowTablePassword.Visible == true)
            {
                Activate(true);
            }
            else
            {
                // Typed keys are normalized by trimming and turning the letter o or O into the
                // digit zero. For example, " AB1O-xo " becomes "AB10-x0". The cleaned text is
                // written back so Activate sends this same string.
                txtLKey.Text = txtLKey.Text.Trim().Replace("o", "0").Replace("O", "0");
                // The key's format is checked locally before any network call is made.
                if (!License.VerifyLicenseKey(txtLKey.Text))
                {
                    this.ResultFailure = PageString("ActivationErrorLicenseKeyInvalid");
                    return;
                }
                // One of 50 numbered hosts is chosen at random, since Next(0, 50) returns 0 to 49.
                string serverString = String.Format("https://a{0}.activation.example/Activation.asmx", (new Random()).Next(0, 50));
                LicenseInfo li = new LicenseInfo();
                li.GetLicenseInformation(serverString, txtLKey.Text);

                // There is a single retry on a newly chosen host; the new Random may pick the same
                // number again.
                if (li.error)  
                {
                    serverString = String.Format("https://a{0}.activation.example/Activation.asmx", (new Random()).Next(0, 50));
                    li = new LicenseInfo();
                    li.GetLicenseInformation(serverString, txtLKey.Text);
                }

                // Reaching this point with an error means both lookups failed.
                if (li.error)
                {
                    this.ResultFailure = PageString("ActivationErrorCommunicationProblem");
                }
                else if (li.exists)
                {
                    // Every purchase type except Lease activates immediately with fixed
                    // placeholder credentials. Leased keys first need the account email and
                    // password.
                    if (li.purchaseType != LicensePurchaseType.Lease)
                    {
                        Activate(false);
                    }
                    else
                    {
                        // The entry table is swapped for the credentials table and Go becomes
                        // Activate Now, so the next press takes the branch at the top.
                        ActivateNowTablePassword.Visible = true;
                        ActivateNowTable.Visible = false;
                        ActivateNowGoButton.ImageFile = "Save.png";
                        ActivateNowGoButton.ResourceIDGlobal = "ButtonBar_ActivateNow";
                    }
                }
                else
                {
                    // The lookup succeeded but the service does not know this key.
                    this.ResultFailure = PageString("ActivationErrorLicenseKeyInvalid");
                }
            }
        }

        /// <summary>
        /// Event handler for the cancel button click event
        /// </summary>
        /// <remarks>
        /// Hides the activation controls and shows the main screen controls
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ActivateNowCancelButton_Click(object sender, EventArgs e)
        {
            // Only the failure message is cleared; any success message is left as it is.
            this.ResultFailure = "";
            HideAll();
            ShowIntroPage();
        }

        #endregion

        #region Functions
        /// <summary>
        /// Processes the activation screen
        /// </summary>
        /// <remarks>
        /// Initializes server information and activates a new product license
        /// </remarks>
        /// <param name="lease"></param>
        private void Activate(bool lease)
        {
            // For leased keys, both fields must be non-blank after trimming. The password is then
            // sent exactly as typed, untrimmed.
            if (lease && txtEAddress.Text.Trim().Length == 0)
            {
                this.ResultFailure = PageString("ActivationErrorNoEmail");
                return;
            }
            if (lease && txtPassword.Text.Trim().Length == 0)
            {
                this.ResultFailure = PageString("ActivationErrorNoPW");
                return;
            }


            LicensingManager lm = new LicensingManager();

            ActivationRequest ar = new ActivationRequest();
            ar.LicenseKey = txtLKey.Text;
            // The machine name is sent in upper case.
            ar.MachineName = Environment.MachineName.ToUpper();
            ar.MasterProductName = HelpApplicationID;
            ar.MasterProductVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(1);
            if (lease)
            {
                ar.Email = txtEAddress.Text.Trim();
                ar.Password = txtPassword.Text;
            }
            else
            {
                // Non-lease activations send fixed placeholder credentials instead of account
                // details.
                ar.Email = "xxxxxx@xxxxxx.com";
                ar.Password = "xxxxxx";
            }
            ar.VerifyAndClean();

            ActivationResult atr = lm.Activate(ar);
            switch (atr.ResultCode)
            {
                case ActivationResult.ResultCodes.OK:
                    // Create/activate the new license key
                    Licensing.CurrentLicenseKey = atr.LicenseData.LicenseKey;
                    Licensing.ProductLicense.CustomerEmail = atr.LicenseData.CustomerEmail;
                    Licensing.ProductLicense.LicenseKey = atr.LicenseData.LicenseKey;
                    Licensing.ProductLicense.ProductID = atr.LicenseData.ProductID;
                    Licensing.CurrentActivationKey = atr.LicenseData.ActivationString;
                    HideAll();
                    ShowIntroPage();
                    // Any functionality key other than "PRO" gets the Enterprise thank-you text.
                    if (atr.LicenseData.FunctionalityKey == "PRO")
                    {
                        // The message is escaped before it is placed inside a JavaScript string
                        // literal. Both branches use the key "ShowThankYou", so at most one such
                        // alert is registered.
                        ScriptManager.RegisterClientScriptBlock(Page, GetType(), "ShowThankYou", "parent.ShowAlertWindow(\"" + TextHelper.EscapeString(PageString("ActivatedSuccessfullyPro")) + "\");", true);
                    }
                    else
                    {
                        ScriptManager.RegisterClientScriptBlock(Page, GetType(), "ShowThankYou", "parent.ShowAlertWindow(\"" + TextHelper.EscapeString(PageString("ActivatedSuccessfullyEnt")) + "\");", true);
                    }
                    SSWeb.HelperClasses.CustomStatsPage.RefreshApplicationFriendlyName();
                    break;

                case ActivationResult.ResultCodes.CommunicationProblem:
                    this.ResultFailure = PageString("ActivationErrorCommunicationProblem");
                    break;

                case ActivationResult.ResultCodes.EmailAddressInvalid:
                    this.ResultFailure = PageString("ActivationErrorEmailAddressInvalid");
                    break;

                case ActivationResult.ResultCodes.LicenseKeyDisabled:
                    this.ResultFailure = PageString("ActivationErrorLicenseKeyDisabled");
                    break;

                case ActivationResult.ResultCodes.LicenseKeyExpired:
                    this.ResultFailure = PageString("ActivationErrorLicenseKeyExpired");
                    break;

                case ActivationResult.ResultCodes.LicenseKeyInvalid:
                    this.ResultFailure = PageString("ActivationErrorLicenseKeyInvalid");
                    break;

                case ActivationResult.ResultCodes.LicenseKeyWrongVersion:
                    this.ResultFailure = PageString("ActivationErrorLicenseKeyWrongVersion");
                    break;

                // No key and wrong version reuse the messages for an invalid key and for a
                // wrong-version key.
                case ActivationResult.ResultCodes.NoLicenseKey:
                    this.ResultFailure = PageString("ActivationErrorLicenseKeyInvalid");
                    break;

                case ActivationResult.ResultCodes.NoMoreActivations:
                    if (!lease)
                    {
                        this.ResultFailure = PageString("ActivationErrorNoMoreActivationsLeased");
                    }
                    else
                    {
                        this.ResultFailure = PageString("ActivationErrorNoMoreActivations");
                    }
                    break;

                case ActivationResult.ResultCodes.Other:
                    // The service's own message is inserted into the format string.
                    this.ResultFailure = String.Format(PageString("ActivationErrorOther"), atr.ResultMessage);
                    break;

                case ActivationResult.ResultCodes.OverServerLimit:
                    this.ResultFailure = PageString("ActivationErrorOverServerLimit");
                    break;

                case ActivationResult.ResultCodes.OverSiteLimit:
                    this.ResultFailure = PageString("ActivationErrorOverSiteLimit");
                    break;

                case ActivationResult.ResultCodes.OverUserLimit:
                    this.ResultFailure = PageString("ActivationErrorOverUserLimit");
                    break;

                case ActivationResult.ResultCodes.PasswordInvalid:
                    this.ResultFailure = PageString("ActivationErrorPasswordInvalid");
                    break;

                case ActivationResult.ResultCodes.WrongProduct:
                    this.ResultFailure = PageString("ActivationErrorWrongProduct");
                    break;

                case ActivationResult.ResultCodes.WrongVersion:
                    this.ResultFailure = PageString("ActivationErrorLicenseKeyWrongVersion");
                    break;

                // Any result code not listed sets no message, and the page stays as it is.
                default:
                    break;
            }
        }

        /// <summary>
        /// Displays the main screen controls
        /// </summary>
        /// <remarks>
        /// Calculates license data and licensing information for showing in the screen controls
        /// </remarks>
        private void ShowIntroPage()
        {
            // The license is reloaded first, so the labels reflect an activation that has just
            // completed.
            Licensing.ReloadProductLicense();

            string licKey = Licensing.CurrentLicenseKey;
            License prodLicense = Licensing.ProductLicense;

            //show only the product license
            ShowLicensePaidVersionTable.Visible = true;

            if (Licensing.BetaVersion)
            {
                BetaArea.Visible = true;
                String bExp = GlobalString("@NA");
                bExp = Licensing.BetaExpiration.ToShortDateString();

                // The beta expiry is shown in the current culture's short date format.
                lblBeta.Text = String.Format(PageString("ActiveExpires"), bExp);
            }

            if (Licensing.CheckIsFreeVersion(licKey, prodLicense))
            {
                CalcFreeData();
                ActivateImageButton.Visible = true;
            }
            else
            {
                CalcLicenseData();
                ActivateImageButton.Visible = true;
                // For paid keys, the Activate button is relabeled as Enter New.
                ActivateImageButton.ResourceIDGlobal = "ButtonBar_EnterNew";
                // Reactivate is offered only for MultiActivation licenses.
                if (prodLicense.LicensePurchaseType == LicensePurchaseType.MultiActivation)
                {
                    ReactivateImageButton.Visible = true;
                }
            }
            // Any exception from the over-limit check is swallowed and no message is shown.
            try
            {
                if (Licensing.CheckIsOverLimit(licKey, prodLicense))
                {
                    this.ResultFailure = PageString("TooManySites");
                }
            }
            catch
            {
                //Hide the error if not supposed to be shown
            }

        }

        /// <summary>
        /// Hides all screen controls
        /// </summary>
        /// <remarks>
        /// Hides all controls before displaying more controls
        /// </remarks>
        private void HideAll()
        {
            // This resets the four buttons and the three tables but not BetaArea, which is only
            // ever switched on.
            ActivateImageButton.Visible = false;
            ReactivateImageButton.Visible = false;
            ActivateNowCancelButton.Visible = false;
            ActivateNowGoButton.Visible = false;

            ActivateNowTablePassword.Visible = false;
            ShowLicensePaidVersionTable.Visible = false;
            ActivateNowTable.Visible = false;
        }

        /// <summary>
        /// Calculates the license display information
        /// </summary>
        /// <remarks>
        /// Calculates display data for the main screen controls for the free license version
        /// </remarks>
        private void CalcFreeData()
        {
            this.ResultFailure = "";
            StringBuilder limits = new StringBuilder();

            // An empty key is shown as N/A.
            lblLicenseKey.Text = Licensing.CurrentLicenseKey.HasValue() ? Licensing.CurrentLicenseKey : GlobalString("@NA");
            lblExpires.Text = GlobalString("@Never");
            lblProductEdition.Text = GlobalString("@Free");
            lblStatus.Text = Licensing.IsLicenseActivated ? PageString("StatusActive") : PageString("StatusDeactive");
            lblType.Text = GlobalString("@Free");

            string productVersion = "";
            if (Licensing.ProductLicense.ProductVersion.HasValue())
            {
                productVersion = Licensing.ProductLicense.ProductVersion;
                // Only the part before the first dot is kept, so "4.1" is shown as "4"; a version
                // with no dot is left whole.
                int dotLocation = productVersion.IndexOf('.');
                if (dotLocation != -1)
                {
                    productVersion = productVersion.Remove(dotLocation);
                }
            }
            else
            {
                productVersion = GlobalString("@NA");
            }
            // Each limit format string gets "<br />" appended, so the label shows one limit per
            // line, with the label text written as HTML.
            limits.AppendFormat(PageString("Product") + "<br />", HelpApplicationID);
            limits.AppendFormat(PageString("Version") + "<br />", productVersion);
            // The free edition always shows one site.
            limits.AppendFormat(PageString("Sites") + "<br />", "1");
            lblLimits.Text = limits.ToString();
        }

        /// <summary>
        /// Calcualte the license display information
        /// </summary>
        /// <remarks>
        /// Calculates the display information for the license screen controls
        /// </remarks>
        private void CalcLicenseData()
        {
            this.ResultFailure = "";
            StringBuilder limits = new StringBuilder();

            lblLicenseKey.Text = Licensing.CurrentLicenseKey;
            // When the key is not activated, only the key label and an empty limits string are
            // set; the other labels keep their earlier text.
            if (Licensing.IsLicenseActivated)
            {
                lblExpires.Text = GetExpiration(Licensing.ProductLicense);
                lblProductEdition.Text = GetProductName(Licensing.ProductLicense);
                lblStatus.Text = Licensing.IsLicenseActivated ? PageString("StatusActive") : PageString("StatusDeactive");

                // The resource name is built from the enum name; for example, MultiActivation
                // looks up "TypeMultiActivation".
                lblType.Text = PageString("Type" + Licensing.ProductLicense.LicensePurchaseType.ToString());

                limits.AppendFormat(PageString("Product") + "<br />", HelpApplicationID);
                limits.AppendFormat(PageString("Version") + "<br />", Licensing.ProductLicense.ProductVersion);

                // Limits are read from the activation string, not from the license key.
                License activationKey = new EvbeDex.Licensing.License(Licensing.CurrentActivationKey);

                int svrs = Licensing.GetLicenseServerLimit(Licensing.CurrentLicenseKey, Licensing.ProductLicense);
                // The remote agents line is added only when the server limit is unlimited (-1); a
                // finite limit adds no line.
                if (svrs == -1)
                {
                    limits.AppendFormat(PageString("RemoteAgents") + "<br />", 
                        PageString("Unlimited"));
                }
                if (activationKey.MaxSites == -1)
                {
                    // SiteCount is passed as a second argument, so the Sites format string can
                    // show the current count next to the limit.
                    limits.AppendFormat(PageString("Sites") + "<br />", PageString("Unlimited"), SiteCount);
                }
                else
                {
                    // N0 adds group separators and no decimals; for example, 1000 becomes "1,000"
                    // under an English culture.
                    limits.AppendFormat(PageString("Sites") + "<br />",
                        activationKey.MaxSites.ToString("N0"), SiteCount);
                }
            }
            lblLimits.Text = limits.ToString();
        }

        /// <summary>
        /// Returns the key expiration date
        /// </summary>
        /// <remarks>
        /// Returns the date the current key expires
        /// </remarks>
        /// <param name="prodLicense"></param>
        /// <returns></returns>
        private string GetExpiration(License prodLicense)
        {
            DateTime fullExpiration = prodLicense.ExpirationDate;

            if (fullExpiration.ToShortDateString().Trim() != "")
            {
                if (Licensing.ProductLicense.IsTrialKey)
                {
                    // A year of 9999 or later is treated as never expiring.
                    if (Licensing.ProductLicense.ExpirationDate.Year >= DateTime.MaxValue.Year)
                    {
                        //expiration set is set to the max date
                        return GlobalString("@Never");
                    }
                    // A trial that has not yet expired shows its plain date.
                    if (Licensing.ProductLicense.ExpirationDate > DateTime.Now)
                    {
                        return Licensing.ProductLicense.ExpirationDate.ToShortDateString();
                    }
                    //Trial
                    this.ResultFailure = PageString("TrialExpired");
                    // The TrialExpired message set here survives because CalcLicenseData cleared
                    // ResultFailure before calling this method. ShowIntroPage may still replace it
                    // with the over-limit message.
                    return "<font color=red>" + Licensing.ProductLicense.ExpirationDate.ToShortDateString() + "</font>";
                }
                else
                {
                    if (Licensing.ProductLicense.ExpirationDate.Year >= DateTime.MaxValue.Year)
                    {
                        //expiration set is set to the max date
                        return GlobalString("@Never");
                    }
                    // The parameter and Licensing.ProductLicense refer to the same object for the
                    // only caller, CalcLicenseData.
                    return prodLicense.ExpirationDate.ToShortDateString();
                }
            }
            return GlobalString("@NA");
        }

        /// <summary>
        /// Determines and returns the name of the current product
        /// </summary>
        /// <remarks></remarks>
        /// <param name="license"></param>
        /// <returns></returns>
        private string GetProductName(License license)
        {
            try
            {
                // The edition is decided only by the enterprise check; any exception makes this
                // method return an empty string.
                return IsEnterprise ? GlobalString("@Enterprise") : GlobalString("@Professional");
            }
            catch
            {
            }

            return "";
        }

        #endregion

    }
}
