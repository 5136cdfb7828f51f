namespace SmarterStats.Config
{
	/// <summary>
	/// Security levels of a site user. The name is stored as text in ConfigUser.SecurityLevel,
	/// where the pages compare it with "Admin" and "User".
	/// </summary>
	public enum ConfigAdminSecurityLevels
	{
		Admin,
		User
	}
}
