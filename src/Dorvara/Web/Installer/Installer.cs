using System.IO;
using System.Windows.Forms;

namespace Dorvara.Web.Installer
{
	/// <summary>
	/// The installer program.
	/// </summary>
	public static class Installer
	{
		/// <summary>
		/// The words a condition yields; Condition reads "true" (any letter case) as met.
		/// </summary>
		internal static readonly string s_ConditionTrue = "true";
		internal static readonly string s_ConditionFalse = "false";

		/// <summary>
		/// Installs (or, started as the copy beside its Install.data, uninstalls) in one window.
		/// </summary>
		[System.STAThread]
		public static void Main(string[] args)
		{
			InstallerHost host = new InstallerHost(args, Path.GetDirectoryName(Application.ExecutablePath));
			InstallController controller = new InstallController(host);
			if (host.Repair() && controller.GetInstall() == null)
			{
				MessageBox.Show(Strings.RepairProcessFailed + "Install.data could not be read.");
				return;
			}
			Application.Run(new InstallerWindow(controller));
		}
	}
}
