using System.IO;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Reads and writes Install.data (the XML form of an Install tree).
	/// </summary>
	public static class InstallSerializer
	{
		public static T Load<T>(string path)
		{
			using (FileStream stream = File.OpenRead(path))
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
		}

		public static void Save<T>(T value, string path)
		{
			using (FileStream stream = File.Create(path))
				new XmlSerializer(typeof(T)).Serialize(stream, value);
		}
	}
}
