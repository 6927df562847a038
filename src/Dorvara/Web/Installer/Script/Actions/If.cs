namespace Dorvara.Web.Installer.Script.Actions
{
	/// <summary>
	/// Runs its items only when its Condition is met.
	/// </summary>
	public sealed class If : ActionGroup
	{
		Condition condition;

		public Condition Condition
		{
			get { return condition; }
			set { condition = value; }
		}

		bool IsMet()
		{
			Condition.owningGroup = this;
			Condition.owningInstall = Root;
			return Condition.Evaluate(Root.Undoing);
		}

		public override void Execute()
		{
			if (IsMet())
				base.Execute();
		}

		public override void Undo()
		{
			if (IsMet())
				base.Undo();
		}
	}
}
