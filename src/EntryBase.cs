/// <summary>
/// Marks a builder of archive entries.
/// </summary>
internal interface EntryBase
{
}
