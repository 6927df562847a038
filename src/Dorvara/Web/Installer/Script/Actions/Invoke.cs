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

		Function GetFunction()
		{
			Function function = Parent.GetFunction(Name);
			if (function == null)
				throw new ApplicationException("Function " + Name + " not found.");

			// The function sees the variables of the group that invokes it.
			function.Parent = Parent;
			function.Root = Root;
			return function;
		}

		public override void Execute()
		{
			GetFunction().Execute();
		}

		public override void Undo()
		{
			GetFunction().Undo();
		}
	}
}
