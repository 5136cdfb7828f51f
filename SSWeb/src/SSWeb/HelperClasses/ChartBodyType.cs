namespace SSWeb.HelperClasses
{
	/// <summary>
	/// The chart engine a user picks (ConfigUser.ChartBodyType): 1 is the native (Silverlight,
	/// ChartHelperSL) charts, 2 the standard chart images.
	/// </summary>
	public enum ChartBodyType
	{
		Native = 1,
		Standard = 2
	}
}
