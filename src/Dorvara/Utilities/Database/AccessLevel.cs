namespace Dorvara.Utilities.Database
{
	/// <summary>
	/// Access a user has to a persistent object; a higher level includes the lower ones.
	/// </summary>
	internal enum AccessLevel
	{
		None,
		Public,
		Reconstruct,
		Private,
		System
	}
}
