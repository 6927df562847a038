using ICSharpCode.SharpZipLib.Core;

/// <summary>
/// Path filter from ';'-separated regular expressions, '-' in front excluding (the package's PathFilter).
/// </summary>
internal sealed class PatternFilter : PathFilter, EntryFilter
{
	public PatternFilter(string filter) : base(filter)
	{
	}
}
