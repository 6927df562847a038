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
	}
}
