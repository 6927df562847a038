using System;
using System.Data;
using System.Globalization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Evaluates arithmetic and boolean expressions such as "1 + 2" or "'a' = 'b'".
	/// </summary>
	internal static class ScriptEvaluator
	{
		internal static string EvaluateString(string expression)
		{
			using (DataTable table = new DataTable())
			{
				object result = table.Compute(expression, null);
				if (result is bool)
					return (bool)result ? Installer.s_ConditionTrue : Installer.s_ConditionFalse;
				return Convert.ToString(result, CultureInfo.InvariantCulture);
			}
		}
	}
}
