using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// A named group that does not run in place; an Invoke runs it.
	/// </summary>
	public sealed class Function : ActionGroup
	{
		string name;

		[XmlAttribute]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
	}
}
