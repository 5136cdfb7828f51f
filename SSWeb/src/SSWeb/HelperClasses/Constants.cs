namespace SSWeb.HelperClasses
{
	/// <summary>
	/// Shared constants. NullI marks an int that holds no value.
	/// </summary>
	public class Constants
	{
		public const int NullI = int.MinValue;

		public Constants()
		{
		}
	}
}
