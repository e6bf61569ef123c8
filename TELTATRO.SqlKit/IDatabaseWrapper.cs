namespace TELTATRO.SqlKit
{
	/// <summary>
	/// A connection to one database.
	/// </summary>
	public interface IDatabaseWrapper
	{
	}
}
