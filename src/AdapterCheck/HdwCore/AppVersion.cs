namespace AdapterCheck.HdwCore
{
	/// <summary>
	/// The adapter's version, as its identify reply reports it.
	/// </summary>
	public enum AppVersion : byte
	{
		V1 = 1,
		V2 = 2,
		V3 = 3
	}
}
