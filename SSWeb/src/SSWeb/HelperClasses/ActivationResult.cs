/*
 * Carries the outcome of one license activation attempt: a result code from the enum, a message
 * for display, and optionally the license data. The enum separates success from key, account,
 * limit, version, product and communication failures.
 */
using EvbeDex.Licensing;

namespace SSWeb.HelperClasses
{
    public class ActivationResult
    {
        public enum ResultCodes
        {
            OK,
            NoLicenseKey,
            LicenseKeyInvalid,
            EmailAddressInvalid,
            PasswordInvalid,
            NoMoreActivations,
            LicenseKeyDisabled,
            LicenseKeyExpired,
            LicenseKeyWrongVersion,
            CommunicationProblem,
            OverServerLimit,
            OverSiteLimit,
            OverUserLimit,
            WrongVersion,
            WrongProduct,
            Other,
        }

        public string ResultMessage = "";
        /// <summary>
        /// A result built with the parameterless constructor reports NoLicenseKey with an empty
        /// message until a caller sets these fields.
        /// </summary>
        public ResultCodes ResultCode = ResultCodes.NoLicenseKey;

        // extra info
        public License LicenseData;

        public ActivationResult() { }

        public ActivationResult(ResultCodes code)
        {
            ResultCode = code;
        }

        public ActivationResult(ResultCodes code, string message)
        {
            ResultCode = code;
            ResultMessage = message;
        }
    }
}
