namespace ふせん
{
	/// <summary>
	/// The values of Config.DoubleClickAction, in the order of the tray menu.
	/// </summary>
	public static class DoubleClickActions
	{
		public const int AddTag = 0;
		public const int TopMost = 1;
		public const int Config = 2;
	}
}
