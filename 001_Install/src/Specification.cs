namespace Install
{
	/// <summary>
	/// Shell notification values passed to SHChangeNotify.
	/// </summary>
	internal static class Specification
	{
		public const int SHCNE_ASSOCCHANGED = 0x08000000;
		public const int SHCNF_FLUSH = 0x1000;
	}
}
