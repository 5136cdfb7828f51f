/*
 * Activates a license key against a remote activation service and maps the outcome to an
 * ActivationResult. Activate cleans the request, rejects an empty or locally invalid key, then
 * builds a License from the request. DoActivation sends that License to the service and checks the
 * returned license against the request. If the attempt at UrlHelper.ActivationUrlS ends in
 * CommunicationProblem or Other, one more attempt goes to UrlHelper.ActivationUrl. When the
 * service replies with text instead of a license, ParseActivationResult turns that text into a
 * result code.
 */
using System;
using System.Globalization;

using EvbeDex.Licensing;

namespace SSWeb.HelperClasses {
    public class LicensingManager {
        #region Variables

        public bool IsActivated = false;
        public bool IsFreeMode = true;

        public string LicenseKey = "";
        public string ActivationKey = "";

        #endregion

        #region Constructor

        public LicensingManager() {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The key checks below read the request as VerifyAndClean leaves it.
        /// </summary>
        public ActivationResult Activate(ActivationRequest request) {
            request.VerifyAndClean();

            if (request.LicenseKey.Length == 0) {
                return new ActivationResult(ActivationResult.ResultCodes.NoLicenseKey);
            }

            // The key is checked locally first, so a key that fails here never reaches the
            // service.
            if (!License.VerifyLicenseKey(request.LicenseKey)) {
                return new ActivationResult(ActivationResult.ResultCodes.LicenseKeyInvalid);
            }

            License lic = SetupLicense(request);

            ActivationResult results = DoActivation(lic, UrlHelper.ActivationUrlS, request);
            // Only these two codes trigger the retry, and a definite answer such as
            // PasswordInvalid or WrongVersion is returned as it is. Whatever the retry returns is
            // the final result.
            if (results.ResultCode == ActivationResult.ResultCodes.CommunicationProblem || results.ResultCode == ActivationResult.ResultCodes.Other) {
                // The license is rebuilt from the request, so the second call starts from the
                // request's values rather than from the object the first call used.
                lic = SetupLicense(request);
                results = DoActivation(lic, UrlHelper.ActivationUrl, request);
            }

            return results;
        }

        /// <summary>
        /// Setups the license for the activation
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private static License SetupLicense(ActivationRequest request) {
            License lic = new License("");

            lic.CustomerEmail = request.Email;
            lic.LicenseKey = request.LicenseKey;
            lic.MachineName = request.MachineName;
            lic.MasterProductName = request.MasterProductName;
            lic.MasterVersion = request.MasterProductVersion;

            // The SQL Server value is stored as a named custom field under "sqlserver" rather than
            // as a typed property.
            lic["sqlserver"] = request.SqlServer;

            return lic;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Activates the specified LIC.
        /// </summary>
        /// <param name="lic">The LIC.</param>
        /// <param name="url">The URL.</param>
        /// <param name="request">The request.</param>
        /// <returns></returns>
        private ActivationResult DoActivation(License lic, string url, ActivationRequest request) {
            try {
                // This OK result carries lic, and it is returned only if every check below passes;
                // failure results carry no license.
                ActivationResult results = new ActivationResult(ActivationResult.ResultCodes.OK);
                results.LicenseData = lic;
                string result = lic.Activate(url, request.Password);

                // An empty activation key, an empty license key, or an activation key equal
                // (ignoring case) to the literal compared here means no usable license came back,
                // so the reply text is mapped instead.
                if (lic.activationKey.ToString().Length == 0 || lic.LicenseKey.Length == 0 || lic.activationKey.ToString().ToLower(CultureInfo.InvariantCulture) == "evbedexactivation,")
                    return ParseActivationResult(result);
                // Checks run in this order and the first failure wins: product name (ignoring
                // case), then version, expiry, and the user, server and site limits.
                if (string.Compare(request.MasterProductName, lic.MasterProductName, true, CultureInfo.InvariantCulture) != 0) {
                    return new ActivationResult(ActivationResult.ResultCodes.WrongProduct);
                }
                else if (request.MasterProductVersion != lic.MasterVersion && lic.MasterVersion != "" && lic.MasterVersion != "*") {
                    return new ActivationResult(ActivationResult.ResultCodes.WrongVersion);
                }
                else if (lic.IsExpired) {
                    return new ActivationResult(ActivationResult.ResultCodes.LicenseKeyExpired);
                }
                else if (request.CurrentUsers != -1 && lic.MaxUsers != -1 && request.CurrentUsers > lic.MaxUsers) {
                    return new ActivationResult(ActivationResult.ResultCodes.OverUserLimit);
                }
                else if (request.CurrentServers != -1 && lic.MaxServers != -1 && request.CurrentServers > lic.MaxServers) {
                    return new ActivationResult(ActivationResult.ResultCodes.OverServerLimit);
                }
                else if (request.CurrentSites != -1 && lic.MaxSites != -1 && request.CurrentSites > lic.MaxSites) {
                    return new ActivationResult(ActivationResult.ResultCodes.OverSiteLimit);
                }

                return results;
            }
            catch (Exception ex) {
                // Any exception, including a null reply failing in ParseActivationResult, becomes
                // CommunicationProblem, which makes Activate retry at the other URL.
                return new ActivationResult(ActivationResult.ResultCodes.CommunicationProblem, ex.Message);
            }
        }

        /// <summary>
        /// Parses the activation result.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <returns></returns>
        private static ActivationResult ParseActivationResult(string results) {
            // Matching ignores case, so "Key Disabled" maps to LicenseKeyDisabled, but surrounding
            // spaces are not trimmed, so " no key" falls to default.
            switch (results.ToLower(CultureInfo.InvariantCulture)) {
                case "email not sent":
                case "customer not found":
                    return new ActivationResult(ActivationResult.ResultCodes.EmailAddressInvalid);
                case "bad boy":
                    return new ActivationResult(ActivationResult.ResultCodes.PasswordInvalid);
                case "no key matches":
                    return new ActivationResult(ActivationResult.ResultCodes.LicenseKeyInvalid);
                case "no key":
                    return new ActivationResult(ActivationResult.ResultCodes.NoLicenseKey);
                case "no activations remaining":
                    return new ActivationResult(ActivationResult.ResultCodes.NoMoreActivations);
                case "key disabled":
                    return new ActivationResult(ActivationResult.ResultCodes.LicenseKeyDisabled);
                case "trial expired":
                    return new ActivationResult(ActivationResult.ResultCodes.LicenseKeyExpired);
                default:
                    // A blank or whitespace-only reply counts as a communication problem, and any
                    // other unknown text is passed back as Other; both make Activate retry.
                    if (results.Trim().Length == 0) {
                        return new ActivationResult(ActivationResult.ResultCodes.CommunicationProblem, results);
                    }
                    else {
                        return new ActivationResult(ActivationResult.ResultCodes.Other, results);
                    }
            }
        }
        #endregion
    }
}
