using System;
using System.Xml.Serialization;

namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Runs the Function of the given name, found in this group or an ancestor.
	/// </summary>
	public sealed class Invoke : Action
	{
		string name;

		[XmlAttribute]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		// The function sees the variables of the group that invokes it.
		Function GetFunction()
		{
			Function function = Parent.GetFunction(Name);
			if (function != null)
			{
				function.Parent = Parent;
				function.Root = Root;
			}
			return function;
		}

		public override void Execute()
		{
			Function function = GetFunction();
			if (function == null)
				throw new ApplicationException("Function " + Name + " not found.");
			function.Execute();
		}

		// A function that was not found at install time has nothing to undo.
		public override void Undo()
		{
			Function function = GetFunction();
			if (function != null)
				function.Undo();
		}
	}
}
