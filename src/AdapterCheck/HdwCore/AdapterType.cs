namespace AdapterCheck.HdwCore
{
	/// <summary>
	/// The adapter's module type, as its identify reply reports it.
	/// </summary>
	public enum AdapterType : byte
	{
	}
}
