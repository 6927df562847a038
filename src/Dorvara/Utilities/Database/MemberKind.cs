namespace Dorvara.Utilities.Database
{
	/// <summary>
	/// What a descriptor binding wraps: a persistent Field, or a labelled FieldInfo or PropertyInfo.
	/// </summary>
	internal enum MemberKind
	{
		Field,
		FieldInfo,
		PropertyInfo
	}
}
