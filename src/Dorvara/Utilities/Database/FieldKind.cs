namespace Dorvara.Utilities.Database
{
	/// <summary>
	/// How a field is stored: Optional fields are written only when set, Transient ones never.
	/// </summary>
	internal enum FieldKind
	{
		Normal,
		Optional,
		Transient
	}
}
