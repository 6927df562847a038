namespace Dorvara.Utilities.Database
{
	/// <summary>
	/// Result of a labelled query method of a persistent type.
	/// </summary>
	internal class QueryResult
	{
	}
}
