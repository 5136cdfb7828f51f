/*
 * A web service that reports product and license details and sets and activates the license key.
 * Every method first checks the caller's credentials with AuthenticateWithException. It then fills
 * a result struct whose Result flag, ResultCode and Message tell the caller the outcome.
 * ActivateLicenseKey uses the key saved by SetLicenseKey, so SetLicenseKey is expected to run
 * first.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using SmarterStats.Config;
using SSWeb.HelperClasses;
using SSWeb.HelperClasses.Licensing;
using System.Reflection;

namespace SSWeb.Services
{
    [WebService(Namespace = "http://www.evbedex.com/smarterstats/ProductInfo.asmx")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class ProductInfo : System.Web.Services.WebService
    {
        /// <summary>
        /// Result reports overall success; ResultCode is 1 on success, -403 when authentication
        /// fails and -1 on other errors.
        /// </summary>
        public struct ProductInfoResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public string ProductName;
            public string ProductVersion;
            public string FeatureSet;
        }
        [WebMethod(Description = "Returns information about the currently installed product.")]
        public ProductInfoResult GetProductInfo(string authUserName, string authPassword)
        {
            ProductInfoResult results = new ProductInfoResult();

            try
            {
                // Any exception from the credential check becomes a -403 result that carries the
                // exception's message.
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception exc)
            {
                results.Result = false;
                results.ResultCode = -403;
                results.Message = exc.Message;
                return results;
            }

            try
            {
                results.ProductName = Licensing.ProductLicense.MasterProductName;
                results.ProductVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
                results.FeatureSet = Licensing.Functionality.ToString();
                results.Result = true;
                results.ResultCode = 1;
                results.Message = String.Empty;
                return results;
            }
            catch (Exception exc)
            {
                results.Result = false;
                results.ResultCode = -1;
                results.Message = "An error occurred while getting the Product information. " + exc.Message;
                return results;
            }

        }

        /// <summary>
        /// Holds the license key only when Result is true.
        /// </summary>
        public struct LicenseInfoResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
            public string LicenseKey;
        }
        [WebMethod(Description = "Returns information about the current product license.")]
        public LicenseInfoResult GetLicenseInfo(string authUserName, string authPassword)
        {
            LicenseInfoResult results = new LicenseInfoResult();

            try
            {
                // Unlike the other three methods, an authentication failure here returns -1 rather
                // than -403.
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception exc)
            {
                results.Result = false;
                results.ResultCode = -1;
                results.Message = exc.Message;
                return results;
            }

            try
            {
                results.Result = true;
                results.ResultCode = 1;
                results.Message = String.Empty;
                results.LicenseKey = Licensing.ProductLicense.LicenseKey;
                return results;
            }
            catch (Exception exc)
            {
                results.Result = false;
                results.ResultCode = -1;
                results.Message = "An error occurred while getting license information. " + exc.Message;
                return results;
            }
        }

        /// <summary>
        /// Returned by SetLicenseKey and ActivateLicenseKey.
        /// </summary>
        public struct GenericResult
        {
            public bool Result;
            public int ResultCode;
            public string Message;
        }
        [WebMethod(Description = "Sets a license key for the MRS.")]
        public GenericResult SetLicenseKey(string authUserName, string authPassword, string key)
        {
            GenericResult results = new GenericResult();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception exc)
            {
                results.Result = false;
                results.ResultCode = -403;
                results.Message = exc.Message;
                return results;
            }

            // The key is saved only after it passes verification; an invalid key returns -1 and
            // leaves the current key unchanged.
            if (EvbeDex.Licensing.License.VerifyLicenseKey(key))
            {
                Licensing.CurrentLicenseKey = key;
                results.Result = true;
                results.ResultCode = 1;
                results.Message = String.Empty;
                return results;
            }

            results.Result = false;
            results.ResultCode = -1;
            results.Message = "License Key could not be verified.";
            return results;
        }
        [WebMethod(Description = "Activates the currently license key for the MRS.")]
        public GenericResult ActivateLicenseKey(string authUserName, string authPassword, string UserName, string Password)
        {
            GenericResult results = new GenericResult();

            try
            {
                ServiceFunctions.AuthenticateWithException(authUserName, authPassword);
            }
            catch (Exception exc)
            {
                results.Result = false;
                results.ResultCode = -403;
                results.Message = exc.Message;
                return results;
            }

            try
            {
                // The license is filled in with the caller's email, the saved key and a fixed
                // product id before activation; Password is sent only as the Activate argument.
                Licensing.ProductLicense.CustomerEmail = UserName;
                Licensing.ProductLicense.LicenseKey = Licensing.CurrentLicenseKey;
                Licensing.ProductLicense.ProductID = 3;
                string activationResults = Licensing.ProductLicense.Activate("http://www.evbedex.com/Billing/Services/Activation.asmx", Password);
                // The activation string is saved whether activation worked or not.
                Licensing.CurrentActivationKey = Licensing.ProductLicense.ActivationString;

                // An empty reply means success, and the new activation key is returned in Message.
                if (activationResults.Length == 0)
                {
                    results.Result = true;
                    results.ResultCode = 1;
                    results.Message = Licensing.CurrentActivationKey;
                    return results;
                }
                // Result stays true for every known failure reply, so callers must check
                // ResultCode: -2 to -9 for known replies and -10 for anything else.
                results.Result = true;
                // Replies are matched after lower-casing, so the server's casing does not matter.
                switch(activationResults.ToLower())
                {
                    case "email not sent":
                        results.ResultCode = -2;
                        results.Message = "A correct email address was not sent to the activation server.  Please verify that you have typed in an email address and that it is the same one used when you ordered the product.";
                        break;
                    case "customer not found":
                        results.ResultCode = -3;
                        results.Message = "A correct email address was not sent to the activation server.  Please verify that you have typed in an email address and that it is the same one used when you ordered the product.";
                        break;
                    case "bad boy":
                        results.ResultCode = -4;
                        results.Message = "The password you specified is invalid for this account.  Please verify that CAPS LOCK is not on.";
                        break;
                    case "no key matches":
                        results.ResultCode = -5;
                        results.Message = "The license key you have entered is invalid.  Please click [cancel]) click [change key] on the licensing screen.";
                        break;
                    case "no key":
                        results.ResultCode = -6;
                        results.Message = "You need to set a license key before activating this product.  Please click [cancel]) click [change key] on the licensing screen.";
                        break;
                    case "no activations remaining":
                        results.ResultCode = -7;
                        results.Message = "You have already activated this product on another machine.  Please send a request to support@evbedex.com and we will update your account allowing for another activation.  if you need to activate this product now, please set your machine name to what it was before you changed it and try activating again.";
                        break;
                    case "key disabled":
                        results.ResultCode = -8;
                        results.Message = "This license has been disabled.  Please contact EvbeDex at support@evbedex.com.";
                        break;
                    case "trial expired":
                        results.ResultCode = -9;
                        results.Message = "This trial license has expired.  To obtain a trial extension, or to purchase the product, please contact EvbeDex at sales@evbedex.com";
                        break;
                    default:
                        results.ResultCode = -10;
                        results.Message = "There was a problem with activation.  Please try again in a few minutes.";
                        break;
                }
                return results;                
            }
            catch (Exception exc)
            {
                // Only an exception sets Result to false, with code -1 and the exception text
                // added to the message.
                results.Result = false;
                results.ResultCode = -1;
                results.Message = "An error occurred while activating the license key. " + exc.Message;
                return results;
            }
        }
    }
}
