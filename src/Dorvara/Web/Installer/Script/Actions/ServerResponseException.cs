using System;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// The deploy server answered with an error ("::" followed by its text).
	/// </summary>
	public sealed class ServerResponseException : Exception
	{
		public ServerResponseException(string project, string serverReply)
			: base(project + ": " + serverReply.Substring(2).Trim())
		{
		}
	}
}
