/// <summary>
/// Decides whether a path is taken.
/// </summary>
internal interface EntryFilter
{
	bool IsMatch(string name);
}
