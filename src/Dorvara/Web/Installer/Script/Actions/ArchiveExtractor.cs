using ICSharpCode.SharpZipLib.Zip;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// SharpZipLib's FastZip, which extracts a downloaded zip archive.
	/// </summary>
	internal sealed class ArchiveExtractor : FastZip
	{
	}
}
