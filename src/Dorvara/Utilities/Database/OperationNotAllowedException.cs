namespace Dorvara.Utilities.Database
{
	/// <summary>
	/// Thrown when an object blocked from being saved is inserted.
	/// </summary>
	internal class OperationNotAllowedException : PersistenceException
	{
		public OperationNotAllowedException()
			: base(null)
		{
		}
	}
}
