namespace EvbeDex.Web
{
    using System.Web;
    using System.Web.UI.WebControls;
    using EvbeDex.HyperControls;
    using EvbeDex.Web.Controls;

    /// <summary>
    /// Specifies the way to authenticate a user
    /// </summary>
    public enum AuthenticationSecurityLevel
    {
        /// <summary>
        /// These numbers are explicit, so any stored or compared values keep their meaning if
        /// members are reordered.
        /// </summary>
        SystemAdmin = 0,
        DomainAdmin = 1,
        User = 2,
        // Names the web interface uses for the same levels.
        System = SystemAdmin,
        SysAdmin = SystemAdmin,
        Admin = DomainAdmin,
        SiteAdmin = DomainAdmin,
        administrator = DomainAdmin,
        Standard = DomainAdmin,
        ReadOnly = User,
    }

	/// <summary>
	/// Specifies why the validation of a form field failed.
	/// </summary>
	public enum ValidationFailureType
	{
		NumberInvalidChars,
		CannotBeEmpty,
		BadEmailAddress,
		NumberMustBeGreaterThanZero,
		NumberMustBeGreaterOrEqualToZero
	}
}
