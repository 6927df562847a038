namespace Dorvara.Utilities.Database
{
	/// <summary>
	/// A named member of a persistent type: its kind and the Field, FieldInfo or PropertyInfo it stands for.
	/// </summary>
	internal sealed class DescriptorField
	{
		private MemberKind kind;
		private object source;

		public MemberKind GetKind()
		{
			return kind;
		}

		public void SetKind(MemberKind value)
		{
			kind = value;
		}

		public object GetSource()
		{
			return source;
		}

		public void SetSource(object value)
		{
			source = value;
		}
	}
}
