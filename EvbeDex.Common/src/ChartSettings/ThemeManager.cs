namespace EvbeDex.ChartSettings
{
	public static class ThemeManager
	{
		/// <summary>
		/// Chart id of the two-day (today and yesterday) chart.
		/// </summary>
		public const int TwoDay = 2;
	}
}
