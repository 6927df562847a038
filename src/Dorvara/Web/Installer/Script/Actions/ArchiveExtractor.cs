using ICSharpCode.SharpZipLib.Zip;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Extracts a downloaded zip archive, through SharpZipLib's FastZip.
	/// </summary>
	internal sealed class ArchiveExtractor : FastZip
	{
	}
}
