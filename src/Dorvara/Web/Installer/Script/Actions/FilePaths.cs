using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// The paths of the files a ModifyTextFile edits; each may hold variables and wildcards.
	/// </summary>
	public sealed class FilePaths
	{
		string[] paths;

		[XmlElement("Path")]
		public string[] Paths
		{
			get { return paths; }
			set { paths = value; }
		}
	}
}
