namespace EvbeDex.Common.Geographics
{
	public static class Geo
	{
		/// <summary>
		/// Folder of the geographic data files, set by the application at start.
		/// </summary>
		public static string FilePath { get; set; }
	}
}
