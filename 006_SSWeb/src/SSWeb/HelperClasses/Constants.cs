namespace SSWeb.HelperClasses
{
	/// <summary>
	/// Holds no members; only the default constructor exists.
	/// </summary>
	public class Constants
	{
		public Constants()
		{
		}
	}
}
