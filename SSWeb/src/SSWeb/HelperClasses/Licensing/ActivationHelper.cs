/*
 * Activates a product license for this machine through the licensing manager and records the
 * license data it returns. Activate builds a request from the caller's key, email and password,
 * plus the upper-cased machine name, a fixed product name and the first version part of the
 * executing assembly. On success it copies the license fields into the shared Licensing state and
 * returns true. On failure it maps the result code to a resource key in ErrorText and returns
 * false.
 */
using System;
using System.Reflection;

namespace SSWeb.HelperClasses.Licensing
{
	public class ActivationHelper
	{
		public ActivationHelper()
		{
		}

        /// <summary>
        /// ErrorText holds a resource key, not display text. It is empty on success and for any
        /// result code the switch does not list. Whenever the method returns, result holds the
        /// manager's reply, so callers can inspect it on failure too.
        /// </summary>
        public static bool Activate(string licenseKey, string emailAddress, string password, out string ErrorText, out ActivationResult result)
        {
            LicensingManager manager = new LicensingManager();
            ActivationRequest request = new ActivationRequest();
            request.Email = emailAddress;
            request.LicenseKey = licenseKey; 
            request.MachineName = Environment.MachineName.ToUpper();
            request.MasterProductName = "SmarterStats";
            request.MasterProductVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(1);
            request.Password = password;
            request.VerifyAndClean();


            // Set before the call because an out parameter must be assigned on every return path,
            // including the OK return below.
            ErrorText = "";
            result = manager.Activate(request);

            switch (result.ResultCode)
            {
                // Only this case writes to Licensing. The same key goes into both
                // CurrentLicenseKey and ProductLicense.LicenseKey, and the activation string is
                // kept apart in CurrentActivationKey.
                case ActivationResult.ResultCodes.OK:
                    {
                        // set activation data since it is okay
                        Licensing.CurrentLicenseKey = result.LicenseData.LicenseKey;
                        Licensing.ProductLicense.CustomerEmail = result.LicenseData.CustomerEmail;
                        Licensing.ProductLicense.LicenseKey = result.LicenseData.LicenseKey;
                        Licensing.ProductLicense.ProductID = result.LicenseData.ProductID;
                        Licensing.ProductLicense.LicensePurchaseType = result.LicenseData.LicensePurchaseType;
                        Licensing.ProductLicense.ExpirationDate = result.LicenseData.ExpirationDate;
                        Licensing.CurrentActivationKey = result.LicenseData.ActivationString;

                        return true; // done!
                    }
                case ActivationResult.ResultCodes.CommunicationProblem: ErrorText = "ActivationErrorCommunicationProblem"; break;
                case ActivationResult.ResultCodes.EmailAddressInvalid: ErrorText = "ActivationErrorEmailAddressInvalid"; break;
                case ActivationResult.ResultCodes.LicenseKeyDisabled: ErrorText = "ActivationErrorLicenseKeyDisabled"; break;
                case ActivationResult.ResultCodes.LicenseKeyExpired: ErrorText = "ActivationErrorLicenseKeyExpired"; break;
                case ActivationResult.ResultCodes.LicenseKeyInvalid: ErrorText = "ActivationErrorLicenseKeyInvalid"; break;
                case ActivationResult.ResultCodes.LicenseKeyWrongVersion: ErrorText = "ActivationErrorLicenseKeyWrongVersion"; break;
                case ActivationResult.ResultCodes.NoLicenseKey: ErrorText = "ActivationErrorNoLicenseKey"; break;
                case ActivationResult.ResultCodes.NoMoreActivations: ErrorText = "ActivationErrorNoMoreActivations"; break;
                case ActivationResult.ResultCodes.Other: ErrorText = "ActivationErrorOther"; break;
                case ActivationResult.ResultCodes.OverServerLimit: ErrorText = "ActivationErrorOverServerLimit"; break;
                case ActivationResult.ResultCodes.OverSiteLimit: ErrorText = "ActivationErrorOverSiteLimit"; break;
                case ActivationResult.ResultCodes.OverUserLimit: ErrorText = "ActivationErrorOverUserLimit"; break;
                case ActivationResult.ResultCodes.PasswordInvalid: ErrorText = "ActivationErrorPasswordInvalid"; break;
                case ActivationResult.ResultCodes.WrongProduct: ErrorText = "ActivationErrorWrongProduct"; break;
                case ActivationResult.ResultCodes.WrongVersion: ErrorText = "ActivationErrorWrongVersion"; break;
            }

            // Every non-OK code ends here, including codes with no case, which leave ErrorText
            // empty.
            return false; // didn't return results
        }
	}
}
